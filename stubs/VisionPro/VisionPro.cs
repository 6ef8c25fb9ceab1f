// Stand-in for the Cognex VisionPro engine (not served: it needs its native engine and a licence).
// Only what our VisionProTool calls: a tool block with named input and output terminals, loaded
// from and saved to a file (kept here as JSON, not in Cognex's own format), run with an image, and
// an edit control for its outputs. A plain stand-in: the run does no vision; it hands the input
// image on as "OutputImage" and keeps the outputs as they were edited and saved.
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace Cognex.VisionPro
{
    public interface ICogImage
    {
        Bitmap ToBitmap();
    }

    public class CogImage24PlanarColor : ICogImage
    {
        private readonly Bitmap bitmap;

        public CogImage24PlanarColor(Bitmap bitmap)
        {
            this.bitmap = new Bitmap(bitmap);
        }

        public Bitmap ToBitmap() => new Bitmap(bitmap);
    }

    public enum CogToolResultConstants
    {
        Accept,
        Error
    }

    public static class CogSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>
        /// The stand-in knows one kind of object, the tool block.
        /// </summary>
        public static object LoadObjectFromFile(string path) =>
            JsonConvert.DeserializeObject<ToolBlock.CogToolBlock>(File.ReadAllText(path, Encoding.UTF8), Settings);

        public static void SaveObjectToFile(object obj, string path) =>
            File.WriteAllText(path, JsonConvert.SerializeObject(obj, Settings), Encoding.UTF8);
    }
}

namespace Cognex.VisionPro.ToolBlock
{
    public class CogToolBlockTerminal
    {
        public string Name { get; set; }
        public object Value { get; set; }

        public CogToolBlockTerminal(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Images are run-time values and are not written to the file.
        /// </summary>
        public bool ShouldSerializeValue() => !(Value is ICogImage);
    }

    public class CogToolBlockTerminalCollection : Collection<CogToolBlockTerminal>
    {
        /// <summary>
        /// A missing name throws, as the engine's own collection does.
        /// </summary>
        public CogToolBlockTerminal this[string name] =>
            this.FirstOrDefault(t => t.Name == name) ?? throw new KeyNotFoundException("no terminal " + name);

        public bool Contains(string name) => this.Any(t => t.Name == name);
    }

    public class CogToolBlockRunStatus
    {
        public CogToolResultConstants Result { get; internal set; } = CogToolResultConstants.Accept;
        public string Message { get; internal set; } = string.Empty;
    }

    public class CogToolBlock
    {
        public CogToolBlockTerminalCollection Inputs { get; set; } = new CogToolBlockTerminalCollection { new CogToolBlockTerminal("InputImage", null) };
        public CogToolBlockTerminalCollection Outputs { get; set; } = new CogToolBlockTerminalCollection { new CogToolBlockTerminal("OutputImage", null) };

        [JsonIgnore]
        public CogToolBlockRunStatus RunStatus { get; private set; } = new CogToolBlockRunStatus();

        public void Run()
        {
            RunStatus = new CogToolBlockRunStatus();
            var image = Inputs.Contains("InputImage") ? Inputs["InputImage"].Value as ICogImage : null;
            if (image == null)
            {
                RunStatus.Result = CogToolResultConstants.Error;
                RunStatus.Message = "InputImage is not set";
                return;
            }
            if (Outputs.Contains("OutputImage")) Outputs["OutputImage"].Value = image;
            else Outputs.Add(new CogToolBlockTerminal("OutputImage", image));
        }
    }

    /// <summary>
    /// Edits the Subject's outputs in a grid: a row per output (images left out); a value typed in
    /// is kept as the number, true/false or text it reads as. Rows can be added and deleted.
    /// </summary>
    public class CogToolBlockEditV2 : UserControl
    {
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true, AllowUserToDeleteRows = true };
        private CogToolBlock subject;

        public CogToolBlockEditV2()
        {
            grid.Columns.Add("Name", "Name");
            grid.Columns.Add("Value", "Value");
            grid.CellEndEdit += (s, e) => Apply();
            grid.UserDeletedRow += (s, e) => Apply();
            Controls.Add(grid);
        }

        public CogToolBlock Subject
        {
            get => subject;
            set
            {
                subject = value;
                grid.Rows.Clear();
                if (subject == null) return;
                foreach (var t in subject.Outputs.Where(t => !(t.Value is ICogImage) && t.Name != "OutputImage"))
                    grid.Rows.Add(t.Name, Convert.ToString(t.Value, CultureInfo.InvariantCulture));
            }
        }

        private void Apply()
        {
            if (subject == null) return;
            foreach (var t in subject.Outputs.Where(t => !(t.Value is ICogImage) && t.Name != "OutputImage").ToList())
                subject.Outputs.Remove(t);
            foreach (DataGridViewRow row in grid.Rows)
            {
                var name = Convert.ToString(row.Cells[0].Value)?.Trim();
                if (row.IsNewRow || string.IsNullOrEmpty(name) || subject.Outputs.Contains(name)) continue;
                subject.Outputs.Add(new CogToolBlockTerminal(name, Parse(Convert.ToString(row.Cells[1].Value) ?? string.Empty)));
            }
        }

        private static object Parse(string text)
        {
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            if (bool.TryParse(text, out var b)) return b;
            return text;
        }
    }
}
