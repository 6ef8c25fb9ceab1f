/*
 * Edits one layout as a single table row. The constructor copies a Layout's title, process, input
 * image, record, save folder and save-name head into the controls, and every later text or
 * selection change writes straight back to that same Layout object. The drop-down lists are
 * rebuilt from GlobalVar.dicProcesses whenever a box is clicked or entered, and the input-image
 * list follows the chosen process's dicOutputsMapping. Double-clicks open a folder picker or an
 * output picker, hovering a text box shows its full text, and a right-click on the name opens a
 * rename that checks titles across GlobalVar.dicLayout.
 */
using MyControls.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MyVision.Forms.Pages.SettingPage;
using Serilog;

namespace MyVision.Forms.Pages.SettingPage
{
    public partial class LayoutSettingControl : UserControl
    {
        Layout layout { get; set; } = new Layout();

        /// <summary>
        /// One tip for the row, made on the first hover and released with the row.
        /// </summary>
        private ToolTip toolTip;

        /// <summary>
        /// Process chosen in cmbProcess, looked up by its text; null for the blank entry or for any
        /// name no longer in GlobalVar.dicProcesses.
        /// </summary>
        private ProcessRunBll processRunBll
        {
            get
            {
                if (GlobalVar.dicProcesses.ContainsKey(cmbProcess.Text))
                    return GlobalVar.dicProcesses[cmbProcess.Text];
                else
                    return null;
            }
        }

        /// <summary>
        /// Checked state of the name box; a right-click rename only takes effect while it is
        /// checked.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return lblName.Checked;
            }
        }

        public string Title
        {
            get
            {
                return lblName.Text;
            }
        }
        public string ProcessName
        {
            get
            {
                return cmbProcess.Text;
            }
        }

        public string InputImage
        {
            get
            {
                return cmbInputImage.Text;
            }
        }

        public string SaveImageDir
        {
            get
            {
                return txtSavePath.Text;
            }
        }

        public string RecordImage
        {
            get
            {
                return txtRecord.Text;
            }
        }

        /// <summary>
        /// Handlers are wired before the fields are filled, so filling them raises TextChanged and
        /// writes the same values back into the Layout.
        /// </summary>
        public LayoutSettingControl(Layout layout = null)
        {
            InitializeComponent();

            // A null argument gives a fresh Layout to write into, but the check below tests the
            // argument, so the controls then keep their designer defaults.
            this.layout = layout ?? new Layout();

            txtSavePath.TextChanged += TextBox_TextChanged;
            txtSavePath.MouseHover += TextBox_MouseHover;
            txtSaveNameHead.TextChanged += TextBox_TextChanged;
            txtSaveNameHead.MouseHover += TextBox_MouseHover;
            txtRecord.TextChanged += TextBox_TextChanged;
            txtRecord.MouseHover += TextBox_MouseHover;

            cmbProcess.MouseClick += ComboBox_MouseClick;
            cmbInputImage.MouseClick += ComboBox_MouseClick;
            // Mono raises no MouseClick on a ComboBox; entering the box fills the lists there.
            cmbProcess.Enter += ComboBox_MouseClick;
            cmbInputImage.Enter += ComboBox_MouseClick;
            cmbProcess.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
            cmbInputImage.SelectedIndexChanged += ComboBox_SelectedIndexChanged;

            cmbProcess.Items.Clear();
            // The leading blank item lets the user clear the process choice.
            cmbProcess.Items.Add("");
            cmbProcess.Items.AddRange(GlobalVar.dicProcesses.Keys.ToArray());

            if (layout != null)
            {
                lblName.Text = layout.Title;
                cmbProcess.Text = layout.ProcessName;
                cmbInputImage.Text = layout.InputImage;
                txtRecord.Text = layout.RecordImage;
                txtSavePath.Text = layout.SaveImageDir;
                txtSaveNameHead.Text = layout.SaveImageHead;
            }
        }

        private void ComboBox_MouseClick(object sender, EventArgs e)
        {
            // Dispatches on the sender's designer Name, so renaming either control in the designer
            // silently skips its refresh.
            switch ((sender as ComboBox).Name)
            {
                case "cmbProcess":
                    cmbProcess.Items.Clear();
                    cmbProcess.Items.Add("");
                    cmbProcess.Items.AddRange(GlobalVar.dicProcesses.Keys.ToArray());
                    break;
                case "cmbInputImage":
                    cmbInputImage.Items.Clear();
                    cmbInputImage.Items.Add("");
                    // With no resolvable process, the input list holds only the blank item.
                    if (processRunBll == null)
                        return;
                    // Offers the chosen process's output names as input images; a null key is
                    // shown as blank.
                    foreach (var item in processRunBll.dicOutputsMapping)
                        cmbInputImage.Items.Add(item.Key ?? "");

                    break;
                default:
                    break;
            }
        }

        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Copies the new selection into the Layout held by this row, which is the object the
            // constructor received when one was given.
            switch ((sender as ComboBox).Name)
            {
                case "cmbProcess":
                    layout.ProcessName = cmbProcess.Text;
                    break;
                case "cmbInputImage":
                    layout.InputImage = cmbInputImage.Text;
                    break;
                default:
                    break;
            }
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            // Keeps the Layout in step with every keystroke, again keyed on the sender's designer
            // Name.
            switch ((sender as TextBox).Name)
            {
                case "txtSavePath":
                    layout.SaveImageDir = txtSavePath.Text;
                    break;
                case "txtSaveNameHead":
                    layout.SaveImageHead = txtSaveNameHead.Text;
                    break;
                case "txtRecord":
                    layout.RecordImage = txtRecord.Text;
                    break;
                default:
                    break;
            }
        }

        private void txtSavePath_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "请选择文件夹";
                dialog.ShowNewFolderButton = true;
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                DialogResult result = dialog.ShowDialog();
                // Cancel or an empty pick leaves the current folder; an accepted one flows to
                // layout through TextBox_TextChanged.
                if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    txtSavePath.Text = dialog.SelectedPath;
                }
            }
        }

        private void txtSaveNameHead_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Does nothing unless the process box names a known process.
            if (!GlobalVar.dicProcesses.ContainsKey(ProcessName))
                return;
            using ProcessOutputsSelectForm processOutputSelectForm = new ProcessOutputsSelectForm(GlobalVar.dicProcesses[ProcessName].dicInputsMapping, GlobalVar.dicProcesses[ProcessName].dicOutputsMapping, "");
            processOutputSelectForm.ShowDialog();
            if (!string.IsNullOrEmpty(processOutputSelectForm.SelectedOutput))
            {
                // Appends the chosen output as a brace placeholder: head "Img_" with output
                // "Result" becomes "Img_{Result}"; an empty pick changes nothing.
                txtSaveNameHead.Text = txtSaveNameHead.Text + $"{{{processOutputSelectForm.SelectedOutput}}}";
            }
        }

        private void TextBox_MouseHover(object sender, EventArgs e)
        {
            // The tip is made once and added to components, which is created here if absent, so
            // the control's Dispose releases it.
            if (sender is TextBox box)
            {
                // 显示提示框
                toolTip ??= new ToolTip(components ??= new Container())
                {
                    ToolTipIcon = ToolTipIcon.Info,
                    UseAnimation = true,
                    UseFading = true
                };
                // Shows the full text centred under the box for 1000 ms, so text clipped by a
                // narrow cell can still be read.
                toolTip.Show(box.Text, box, box.Width / 2, box.Height, 1000);
            }
        }

        private void lblName_MouseDown(object sender, MouseEventArgs e)
        {
            // Right button only; other buttons keep the normal checkbox behaviour.
            if (e.Button == MouseButtons.Right)
            {
                using RenameForm renameForm = new RenameForm(lblName.Text, true);
                renameForm.ShowDialog();
                if (renameForm.bRename)
                {
                    string strOriName = renameForm.strOriName;
                    string strNewName = renameForm.strNewName;
                    // Rejects a new name already used as any layout title, including this row's
                    // current title, before anything is changed.
                    foreach (Layout layout in GlobalVar.dicLayout.Values)
                    {
                        if (layout.Title == strNewName)
                        {
                            MessageBox.Show("变量【" + strNewName + "】已存在，请更换名称!", "异常");
                            return;
                        }
                    }

                    // Renames only the first layout whose title equals the old name, and only
                    // while this row is checked; the loop variable shadows the layout field, so
                    // the entry updated is the one found in GlobalVar.dicLayout.
                    foreach (Layout layout in GlobalVar.dicLayout.Values)
                    {
                        if (layout.Title == strOriName && lblName.Checked)
                        {
                            layout.Title = strNewName;
                            lblName.Text = strNewName;
                            return;
                        }
                    }
                }
            }
        }
    }
}
