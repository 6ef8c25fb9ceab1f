using MyControls.Forms;
using Newtonsoft.Json;
using System.Drawing.Drawing2D;
using System.Text;

namespace MyFlowNode
{
    /// <summary>
    /// The node chart of a flow and its runner. Nodes are kept by Text; each node's Links name the
    /// node that follows for each branch index. The actions tell the owner what the user changed.
    /// Right-click opens the palette on empty space and the node's commands on a node; a node is
    /// dragged with the left button and edited by double-click.
    /// </summary>
    public class FlowPanel : Control
    {
        private readonly Dictionary<string, FlowNode> nodes = new Dictionary<string, FlowNode>();
        private static readonly Size NodeSize = new Size(140, 50);
        /// <summary>
        /// The branch kinds and the fewest branches each needs.
        /// </summary>
        private static readonly Dictionary<string, int> MinBranchCount = new Dictionary<string, int> { { "分支", 2 }, { "多分支", 1 } };
        private readonly ContextMenuStrip menu = new ContextMenuStrip();
        private FlowNode dragNode;
        private Point dragOffset;

        public IFlowContext Context { get; }
        public event Action<string, string> AddNodeAction;
        public event Action<string, string, string> CopyNodeAction;
        public event Action<string, string> RenameNodeAction;
        public event Action<string> DeleteNodeAction;
        public event Action<string> EditNodeAction;
        public event Action<string> InAndOutNodeAction;
        public event Action<string> AddBranchAction;
        public event Action<string> DeleteBranchAction;

        public FlowPanel(IFlowContext context)
        {
            Context = context;
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public Dictionary<string, FlowNode> GetAllNodes() => nodes;

        /// <summary>
        /// A new node of the kind, named "&lt;kind&gt;&lt;n&gt;" with the first n not in use.
        /// </summary>
        public FlowNode AddNode(string description, Point location)
        {
            var node = NewNode(description, location);
            AddNodeAction?.Invoke(node.Text, node.Description);
            Invalidate();
            return node;
        }

        /// <summary>
        /// 分支 and 多分支 nodes start with two branches, as their script step starts with the
        /// outputs Branch0 and Branch1.
        /// </summary>
        private FlowNode NewNode(string description, Point location)
        {
            int n = 1;
            while (nodes.ContainsKey(description + n)) n++;
            var node = new FlowNode
            {
                Text = description + n,
                Description = description,
                Location = location,
                BranchCount = MinBranchCount.ContainsKey(description) ? 2 : 1
            };
            nodes.Add(node.Text, node);
            return node;
        }

        /// <summary>
        /// The run follows from the node's branch to the target node.
        /// </summary>
        public void Connect(string from, string branchIndex, string to)
        {
            nodes[from].Links[branchIndex] = to;
            Invalidate();
        }

        private FlowNode NodeAt(Point p) => nodes.Values.LastOrDefault(n => new Rectangle(n.Location, NodeSize).Contains(p));

        /// <summary>
        /// The right-click menu at the point: the palette by group on empty space, adding the
        /// chosen kind there; the node's commands on a node.
        /// </summary>
        public ContextMenuStrip BuildMenu(Point location)
        {
            foreach (var old in menu.Items.Cast<ToolStripItem>().ToList()) old.Dispose();
            menu.Items.Clear();
            var node = NodeAt(location);
            if (node == null)
            {
                foreach (var group in Context.Methods.GroupBy(m => m.Group))
                {
                    var groupItem = new ToolStripMenuItem(group.Key);
                    foreach (var method in group)
                        groupItem.DropDownItems.Add(method.Name, null, (s, e) => AddNode(method.Description, location));
                    menu.Items.Add(groupItem);
                }
                return menu;
            }
            menu.Items.Add("编辑", null, (s, e) => EditNodeAction?.Invoke(node.Text));
            menu.Items.Add("输入输出", null, (s, e) => InAndOutNodeAction?.Invoke(node.Text));
            menu.Items.Add("重命名", null, (s, e) => RenameNode(node));
            menu.Items.Add("复制", null, (s, e) => CopyNode(node));
            menu.Items.Add("删除", null, (s, e) => DeleteNode(node));
            menu.Items.Add(node.Break ? "启用" : "跳过", null, (s, e) =>
            {
                node.Break = !node.Break;
                Invalidate();
            });
            // The run ends at 结束, so it has no link to set.
            if (node.Description != "结束")
            {
                var connect = new ToolStripMenuItem("连接");
                for (int i = 0; i < node.BranchCount; i++)
                {
                    string branch = i.ToString();
                    var branchItem = new ToolStripMenuItem("分支" + branch);
                    node.Links.TryGetValue(branch, out var linked);
                    foreach (var target in nodes.Keys.Where(t => t != node.Text))
                    {
                        var item = new ToolStripMenuItem(target, null, (s, e) => Connect(node.Text, branch, target));
                        item.Checked = target == linked;
                        branchItem.DropDownItems.Add(item);
                    }
                    connect.DropDownItems.Add(branchItem);
                }
                menu.Items.Add(connect);
            }
            if (MinBranchCount.TryGetValue(node.Description, out int min))
            {
                menu.Items.Add("添加分支", null, (s, e) =>
                {
                    node.BranchCount++;
                    AddBranchAction?.Invoke(node.Text);
                    Invalidate();
                });
                menu.Items.Add("删除分支", null, (s, e) =>
                {
                    if (node.BranchCount <= min) return;
                    node.BranchCount--;
                    node.Links.Remove(node.BranchCount.ToString());
                    DeleteBranchAction?.Invoke(node.Text);
                    Invalidate();
                }).Enabled = node.BranchCount > min;
            }
            return menu;
        }

        /// <summary>
        /// A name used by another node is refused; otherwise the links to the node follow it.
        /// </summary>
        private void RenameNode(FlowNode node)
        {
            string oldName = node.Text;
            string newName;
            using (var form = new RenameForm(oldName, true))
            {
                form.ShowDialog();
                if (!form.bRename || form.strNewName == oldName) return;
                newName = form.strNewName;
            }
            if (nodes.ContainsKey(newName))
            {
                MessageBox.Show($"重命名失败,名称[{newName}]已存在!", "异常");
                return;
            }
            nodes.Remove(oldName);
            node.Text = newName;
            nodes.Add(newName, node);
            foreach (var n in nodes.Values)
                foreach (var branch in n.Links.Where(l => l.Value == oldName).Select(l => l.Key).ToList())
                    n.Links[branch] = newName;
            RenameNodeAction?.Invoke(oldName, newName);
            Invalidate();
        }

        /// <summary>
        /// The copy sits to the right of the node, skipped and branched as it is, without links.
        /// </summary>
        private void CopyNode(FlowNode node)
        {
            var copy = NewNode(node.Description, new Point(node.Location.X + NodeSize.Width + 30, node.Location.Y));
            copy.Break = node.Break;
            copy.BranchCount = node.BranchCount;
            CopyNodeAction?.Invoke(node.Text, copy.Text, copy.Description);
            Invalidate();
        }

        private void DeleteNode(FlowNode node)
        {
            nodes.Remove(node.Text);
            foreach (var n in nodes.Values)
                foreach (var branch in n.Links.Where(l => l.Value == node.Text).Select(l => l.Key).ToList())
                    n.Links.Remove(branch);
            DeleteNodeAction?.Invoke(node.Text);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            dragNode = NodeAt(e.Location);
            if (dragNode != null) dragOffset = new Point(e.X - dragNode.Location.X, e.Y - dragNode.Location.Y);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragNode == null) return;
            dragNode.Location = new Point(Math.Max(0, e.X - dragOffset.X), Math.Max(0, e.Y - dragOffset.Y));
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragNode = null;
            if (e.Button == MouseButtons.Right) BuildMenu(e.Location).Show(this, e.Location);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var node = NodeAt(e.Location);
            if (e.Button == MouseButtons.Left && node != null) EditNodeAction?.Invoke(node.Text);
        }

        /// <summary>
        /// Links under the nodes; a skipped node is grey, and after a run a node that ran is green
        /// when it passed and red when it failed.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var node in nodes.Values)
                foreach (var link in node.Links)
                    if (nodes.TryGetValue(link.Value, out var target) && target != node)
                        DrawLink(g, node, link.Key, target);
            using (var kindFont = new Font(Font.FontFamily, Font.Size * 0.85f))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                foreach (var node in nodes.Values)
                {
                    var rect = new Rectangle(node.Location, NodeSize);
                    Color fill = node.Break ? Color.Gainsboro
                        : node.HasRun ? (node.Result ? Color.PaleGreen : Color.LightCoral)
                        : Color.AliceBlue;
                    using (var brush = new SolidBrush(fill)) g.FillRectangle(brush, rect);
                    g.DrawRectangle(node.Break ? Pens.Gray : Pens.SteelBlue, rect);
                    var top = new Rectangle(rect.X, rect.Y + 2, rect.Width, rect.Height / 2);
                    var bottom = new Rectangle(rect.X, rect.Y + rect.Height / 2, rect.Width, rect.Height / 2 - 2);
                    g.DrawString(node.Text, Font, node.Break ? Brushes.Gray : Brushes.Black, top, format);
                    g.DrawString(node.Description, kindFont, Brushes.Gray, bottom, format);
                }
            }
        }

        /// <summary>
        /// An arrow between the two boxes' edges, labelled near its start with the branch index
        /// when the node has more than one branch.
        /// </summary>
        private void DrawLink(Graphics g, FlowNode from, string branch, FlowNode to)
        {
            var a = Center(from);
            var b = Center(to);
            var start = Edge(a, b);
            var end = Edge(b, a);
            g.DrawLine(Pens.DimGray, start, end);
            double angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
            var head = new[]
            {
                end,
                new PointF(end.X - (float)(10 * Math.Cos(angle - 0.4)), end.Y - (float)(10 * Math.Sin(angle - 0.4))),
                new PointF(end.X - (float)(10 * Math.Cos(angle + 0.4)), end.Y - (float)(10 * Math.Sin(angle + 0.4)))
            };
            g.FillPolygon(Brushes.DimGray, head);
            if (from.BranchCount > 1)
                g.DrawString(branch, Font, Brushes.Blue, start.X + (end.X - start.X) / 4 + 3, start.Y + (end.Y - start.Y) / 4);
        }

        private static PointF Center(FlowNode node) =>
            new PointF(node.Location.X + NodeSize.Width / 2f, node.Location.Y + NodeSize.Height / 2f);

        /// <summary>
        /// Where the line from a box's centre c towards p leaves the box.
        /// </summary>
        private static PointF Edge(PointF c, PointF p)
        {
            float dx = p.X - c.X, dy = p.Y - c.Y;
            if (dx == 0 && dy == 0) return c;
            float t = Math.Min(dx == 0 ? float.MaxValue : NodeSize.Width / 2f / Math.Abs(dx),
                               dy == 0 ? float.MaxValue : NodeSize.Height / 2f / Math.Abs(dy));
            return new PointF(c.X + dx * t, c.Y + dy * t);
        }

        public bool Save(string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(nodes.Values.ToList(), Formatting.Indented), Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Throws when the file cannot be read as a chart; the nodes are then left as they were.
        /// </summary>
        public void Load(string path)
        {
            var list = JsonConvert.DeserializeObject<List<FlowNode>>(File.ReadAllText(path, Encoding.UTF8))
                       ?? throw new InvalidDataException("流程文件为空");
            var loaded = list.ToDictionary(n => n.Text);
            nodes.Clear();
            foreach (var node in loaded) nodes.Add(node.Key, node.Value);
            Invalidate();
        }

        /// <summary>
        /// Runs 开始's handler, then each next node's by its kind, following the link of the branch
        /// each handler chose, until 结束 has run. False with the reason when there is no 开始, a
        /// handler throws, or a node has no link for its branch.
        /// </summary>
        public bool Run(out string msg)
        {
            msg = string.Empty;
            // A node passes unless its handler fails it; 开始 and 结束 never do.
            foreach (var n in nodes.Values)
            {
                n.HasRun = false;
                n.Result = true;
            }
            var node = nodes.Values.FirstOrDefault(n => n.Description == "开始");
            if (node == null)
            {
                msg = "流程没有开始节点";
                return false;
            }
            try
            {
                while (true)
                {
                    if (!Context.Delegates.TryGetValue(node.Description, out var handler))
                    {
                        msg = $"[{node.Text}]节点类型[{node.Description}]不存在";
                        return false;
                    }
                    try
                    {
                        handler(node);
                    }
                    catch (Exception ex)
                    {
                        node.Result = false;
                        msg = $"[{node.Text}]运行发生意外,{ex.Message}";
                        return false;
                    }
                    finally
                    {
                        node.HasRun = true;
                    }
                    if (node.Description == "结束") return true;
                    if (!node.Links.TryGetValue(node.BranchIndex, out var next) || !nodes.TryGetValue(next, out var nextNode))
                    {
                        msg = $"[{node.Text}]分支{node.BranchIndex}没有连接";
                        return false;
                    }
                    node = nextNode;
                }
            }
            finally
            {
                if (IsHandleCreated) BeginInvoke(new Action(Invalidate));
            }
        }
    }
}
