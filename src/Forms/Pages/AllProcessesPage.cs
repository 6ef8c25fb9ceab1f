/*
 * Shows one ProcessControl per layout entry whose process exists, tiled side by side across
 * controlsPanel, and keeps dicProcessControls, keyed by layout title, in step with
 * GlobalVar.dicLayout and GlobalVar.dicProcesses. InitVisionUI runs once from the constructor and
 * again on every Invalidated event. Each run first removes and disposes controls whose title no
 * longer matches a valid layout. It then resizes existing controls or creates missing ones, and
 * passes each one its process's current image when GetImage succeeds.
 */
using MyFlowNode;
using MyVision.Forms.Pages;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using MyVision.Forms.Pages.SettingPage;
using HalconDotNet;

namespace MyVision.Forms.Pages
{
    public partial class AllProcessesPage : TabPage
    {
        public Panel controlsPanel;
        public ObservableConcurrentDictionary<string, ProcessControl> dicProcessControls = new ObservableConcurrentDictionary<string, ProcessControl>();
        public AllProcessesPage()
        {
            InitializeComponent();
            this.Name = "AllProcessesPage";
            this.Text = "主界面";
            InitVisionUI();
            // Every invalidation re-runs the whole sync, so layout or process changes are picked
            // up on the next invalidate.
            this.Invalidated += AllProcessesPage_Invalidated;
        }

        private void AllProcessesPage_Invalidated(object? sender, InvalidateEventArgs e) => InitVisionUI();

        public void InitVisionUI()
        {
            //检查并去除多余的ProcessControl窗口
            List<string> processKeys = dicProcessControls.Keys.ToList();
            // Iterates a copied key list because entries are removed inside the loop. A control is
            // dropped, and released, when no layout with its title names an existing process.
            foreach (var p in processKeys)
            {
                bool inLayout = false;
                foreach (var l in GlobalVar.dicLayout.Values)
                {
                    if (l.Title == p && GlobalVar.dicProcesses.ContainsKey(l.ProcessName))
                    {
                        inLayout = true;
                        break;
                    }
                }
                if (!inLayout)
                {
                    if (dicProcessControls.ContainsKey(p))
                    {
                        controlsPanel.Controls.Remove(dicProcessControls[p]);
                        dicProcessControls.TryRemove(p, out ProcessControl processControl);
                        processControl?.Dispose();
                    }
                }
            }

            //检查匹配并初始化ProcessControl窗口
            int cont = 0;
            // cont counts the layouts with an existing process and is the number of columns. When
            // it is zero the division below is never reached, because only those same layouts
            // enter that branch.
            foreach (var l in GlobalVar.dicLayout.Values)
            {
                if (GlobalVar.dicProcesses.ContainsKey(l.ProcessName)) cont++;
            }
            int indexCont = 0;
            // Layouts are read by the indexes 0 to Count-1, so index order is left-to-right order.
            // indexCont advances only for layouts that are shown, so no empty column is left.
            for (int i = 0; i < GlobalVar.dicLayout.Count; i++)
            {
                string processName = GlobalVar.dicLayout[i].ProcessName;
                string title = GlobalVar.dicLayout[i].Title;
                if (GlobalVar.dicProcesses.ContainsKey(processName))
                {
                    // A later layout with a title already in use reuses that control, which ends
                    // up at the later column.
                    if (dicProcessControls.ContainsKey(title))
                    {
                        ProcessControl processControl = dicProcessControls[title];
                        // Example: a panel 803 wide with cont = 3 gives width 267 by integer
                        // division and x positions 0, 267 and 534, leaving a 2-pixel strip at the
                        // right.
                        processControl.Size = new Size(controlsPanel.Size.Width / cont, controlsPanel.Size.Height);
                        processControl.Location = new Point(processControl.Size.Width * indexCont, 0);
                        // ShowHoImage is called only when GetImage reports success.
                        if (GlobalVar.dicProcesses[processName].GetImage(GlobalVar.dicLayout[i], out _, out HObject outImage))
                            dicProcessControls[title].ShowHoImage(outImage);
                    }
                    else
                    {
                        ProcessControl processControl = new ProcessControl(GlobalVar.dicLayout[i]);
                        processControl.Size = new Size(controlsPanel.Size.Width / cont, controlsPanel.Size.Height);
                        processControl.Location = new Point(processControl.Size.Width * indexCont, 0);
                        processControl.SetTitle(title);
                        // Stored under the title, the same key the removal pass above matches
                        // against.
                        dicProcessControls.TryAdd(title, processControl);
                        controlsPanel.Controls.Add(processControl);

                        if (GlobalVar.dicProcesses[processName].GetImage(GlobalVar.dicLayout[i], out _, out HObject outImage))
                            dicProcessControls[title].ShowHoImage(outImage);
                    }
                    indexCont++;
                }
            }
        }
    }
}
