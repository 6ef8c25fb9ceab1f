/*
 * Runs a dialog that adds and deletes products, each kept as a folder under the application path's
 * "所有产品" folder and as an entry in the comma-joined "产品列表" config string. Every handler re-reads
 * that string from config rather than caching it. Only a passing Test enables Create, and editing
 * the name or refreshing the dropdown disables it again, so Create always acts on text that
 * passed. Create copies the loaded product's folder under the new name, appends the name, sets
 * bCreate and closes. Delete removes a chosen product's folder and entry, but never the loaded
 * product or the last listed one.
 */
using MyFlowNode;
using ReaLTaiizor.Forms;
using ReaLTaiizor.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HalconDotNet;
using System.Collections.Concurrent;
using Serilog;
using Serilog.Core;
using System.Net.Mail;
using ReaLTaiizor.Controls;

namespace MyVision.Forms.Pages
{
    public class CreateProductForm : MaterialForm
    {
        private Label uiLabel1;
        private Label uiLabel2;
        private AirButton uiButtonCancel;
        private AirButton uiButtonCreate;
        private AirButton uiButtonTest;
        private TextBox uiTextBoxProductName;
        private ComboBox uiComboBoxProducts;
        private AirButton btnDel;

        /// <summary>
        /// Set to true only by a successful create; Cancel and delete leave it false, so the caller
        /// can read it after the dialog closes.
        /// </summary>
        public bool bCreate = false;

        private IContainer components = null;

        public CreateProductForm()
        {
            InitializeComponent();

            uiButtonCreate.Enabled = false;
            // Mono's ComboBox never raises MouseClick, so entering the box fills it too.
            uiComboBoxProducts.Enter += (s, e) => uiComboBoxProducts_MouseClick(s, null);

            btnDel.Click += (s, e) =>
            {
                MyTool.Tool.ReadStringConfig("产品列表", out string arrayProduct);
                // Splitting an empty config string still yields one empty entry, so "A,B" gives
                // Count 2 and allows a delete, while "A" or "" gives 1 and blocks it.
                List<string> list = arrayProduct.Split(',').ToList();
                //不允许删除最后一包产品
                if (!string.IsNullOrEmpty(uiComboBoxProducts.Text) && list.Count > 1)
                {
                    // The "无" entry in the dropdown is not in the saved list unless a product has
                    // that name, so choosing it deletes nothing. The loaded product is never deleted.
                    if (uiComboBoxProducts.Text == GlobalVar.strProductName)
                        MessageBox.Show("不能删除当前产品[" + uiComboBoxProducts.Text + "]!", "异常");
                    else if (list.Contains(uiComboBoxProducts.Text))
                    {
                        try
                        {
                            // The folder goes first (a missing one is skipped), so a failed delete
                            // leaves the product listed.
                            string folder = Path.Combine(GlobalVar.strApplicationPath + @"所有产品\", uiComboBoxProducts.Text);
                            if (Directory.Exists(folder))
                                Directory.Delete(folder, true);
                            // This match is case-sensitive, unlike the duplicate check in Test,
                            // and removes only the first equal entry.
                            list.Remove(uiComboBoxProducts.Text);
                            MyTool.Tool.WriteConfig("产品列表", string.Join(",", list));
                            // The dialog closes after a delete without setting bCreate.
                            this.Close();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("删除产品[" + uiComboBoxProducts.Text + "]失败,原因是:" + ex.Message, "异常");
                        }
                    }
                }
            };
        }


        private void uiButtonTest_Click(object sender, EventArgs e)
        {
            uiButtonCreate.Enabled = false;
            MyTool.Tool.ReadStringConfig("产品列表", out string arrayProduct);
            List<string> list = arrayProduct.Split(',').ToList();
            // The name becomes a folder and an entry of the comma-joined list, so it must not be
            // empty, hold a comma or match a listed product in any letter case.
            if (string.IsNullOrWhiteSpace(uiTextBoxProductName.Text) || uiTextBoxProductName.Text.Contains(","))
                MessageBox.Show("产品名称不能为空或含有逗号!", "异常");
            else if (list.Contains(uiTextBoxProductName.Text, StringComparer.OrdinalIgnoreCase))
                MessageBox.Show("产品[" + uiTextBoxProductName.Text + "]已存在!", "异常");
            else
                uiButtonCreate.Enabled = true;

        }

        /// <summary>
        /// Copies from the loaded product, not from the dropdown choice. If CopyDirectory returns
        /// false, nothing is added to the list and the dialog stays open.
        /// </summary>
        private void uiButtonCreate_Click(object sender, EventArgs e)
        {
            //从当前产品直接复制一包产品
            if (MyTool.Tool.CopyDirectory(Path.Combine(GlobalVar.strApplicationPath + @"所有产品\", GlobalVar.strProductName), Path.Combine(GlobalVar.strApplicationPath + @"所有产品\", uiTextBoxProductName.Text)))
            {
                MyTool.Tool.ReadStringConfig("产品列表", out string arrayProduct);
                List<string> list = arrayProduct.Split(',').ToList();
                // The new name goes to the end, so "A,B" plus "C" is saved as "A,B,C".
                list.Add(uiTextBoxProductName.Text);
                MyTool.Tool.WriteConfig("产品列表", string.Join(",", list));
                bCreate = true;
                MessageBox.Show("创建产品[" + uiTextBoxProductName.Text + "]成功!");
                this.Close();
            }
        }

        private void uiButtonCancel_Click(object sender, EventArgs e)
        {
            bCreate = false;
            this.Close();
        }

        /// <summary>
        /// Called with a null MouseEventArgs from the Enter handler, which works because e is never
        /// read here.
        /// </summary>
        private void uiComboBoxProducts_MouseClick(object sender, MouseEventArgs e)
        {
            uiButtonCreate.Enabled = false;
            // Clearing first keeps repeated clicks from piling up duplicate entries.
            uiComboBoxProducts.Items.Clear();
            // Rebuilt from config on every click (and entry) so recent creates and deletes show up.
            uiComboBoxProducts.Items.Add("无");
            MyTool.Tool.ReadStringConfig("产品列表", out string arrayProduct);
            List<string> list = arrayProduct.Split(',').ToList();
            foreach (string p in list)
            {
                uiComboBoxProducts.Items.Add(p);
            }
        }

        private void uiTextBoxProductName_TextChanged(object sender, EventArgs e)
        {
            // Any edit voids the earlier Test result, so Create must be tested again.
            uiButtonCreate.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls; the delete button's Click is attached in the constructor
        /// instead of here.
        /// </summary>
        private void InitializeComponent()
        {
            this.uiLabel1 = new Label();
            this.uiLabel2 = new Label();
            this.uiButtonCancel = new AirButton();
            this.uiButtonCreate = new AirButton();
            this.uiButtonTest = new AirButton();
            this.uiTextBoxProductName = new TextBox();
            this.uiComboBoxProducts = new ComboBox();
            this.btnDel = new AirButton();
            this.SuspendLayout();
            // 
            // uiLabel1
            // 
            this.uiLabel1.Font = new Font("宋体", 12F);
            this.uiLabel1.ForeColor = Color.FromArgb(48, 48, 48);
            this.uiLabel1.Location = new Point(120, 97);
            this.uiLabel1.Name = "uiLabel1";
            this.uiLabel1.Size = new Size(100, 23);
            this.uiLabel1.TabIndex = 1;
            this.uiLabel1.Text = "复制源";
            // 
            // uiLabel2
            // 
            this.uiLabel2.Font = new Font("宋体", 12F);
            this.uiLabel2.ForeColor = Color.FromArgb(48, 48, 48);
            this.uiLabel2.Location = new Point(120, 163);
            this.uiLabel2.Name = "uiLabel2";
            this.uiLabel2.Size = new Size(100, 23);
            this.uiLabel2.TabIndex = 2;
            this.uiLabel2.Text = "产品名";
            // 
            // uiButtonCancel
            // 
            this.uiButtonCancel.Customization = "7e3t//Ly8v/r6+v/5ubm/+vr6//f39//p6en/zw8PP8UFBT/gICA/w==";
            this.uiButtonCancel.Font = new Font("宋体", 12F);
            this.uiButtonCancel.Image = null;
            this.uiButtonCancel.Location = new Point(343, 234);
            this.uiButtonCancel.MinimumSize = new Size(1, 1);
            this.uiButtonCancel.Name = "uiButtonCancel";
            this.uiButtonCancel.NoRounding = false;
            this.uiButtonCancel.Size = new Size(100, 35);
            this.uiButtonCancel.TabIndex = 4;
            this.uiButtonCancel.Text = "取消";
            this.uiButtonCancel.Transparent = false;
            this.uiButtonCancel.Click += new EventHandler(this.uiButtonCancel_Click);
            // 
            // uiButtonCreate
            // 
            this.uiButtonCreate.Customization = "7e3t//Ly8v/r6+v/5ubm/+vr6//f39//p6en/zw8PP8UFBT/gICA/w==";
            this.uiButtonCreate.Enabled = false;
            this.uiButtonCreate.Font = new Font("宋体", 12F);
            this.uiButtonCreate.Image = null;
            this.uiButtonCreate.Location = new Point(187, 234);
            this.uiButtonCreate.MinimumSize = new Size(1, 1);
            this.uiButtonCreate.Name = "uiButtonCreate";
            this.uiButtonCreate.NoRounding = false;
            this.uiButtonCreate.Size = new Size(100, 35);
            this.uiButtonCreate.TabIndex = 9;
            this.uiButtonCreate.Text = "创建";
            this.uiButtonCreate.Transparent = false;
            this.uiButtonCreate.Click += new EventHandler(this.uiButtonCreate_Click);
            // 
            // uiButtonTest
            // 
            this.uiButtonTest.Customization = "7e3t//Ly8v/r6+v/5ubm/+vr6//f39//p6en/zw8PP8UFBT/gICA/w==";
            this.uiButtonTest.Font = new Font("宋体", 12F);
            this.uiButtonTest.Image = null;
            this.uiButtonTest.Location = new Point(31, 234);
            this.uiButtonTest.MinimumSize = new Size(1, 1);
            this.uiButtonTest.Name = "uiButtonTest";
            this.uiButtonTest.NoRounding = false;
            this.uiButtonTest.Size = new Size(100, 35);
            this.uiButtonTest.TabIndex = 10;
            this.uiButtonTest.Text = "测试";
            this.uiButtonTest.Transparent = false;
            this.uiButtonTest.Click += new EventHandler(this.uiButtonTest_Click);
            // 
            // uiTextBoxProductName
            // 
            this.uiTextBoxProductName.Font = new Font("宋体", 12F);
            this.uiTextBoxProductName.ForeColor = Color.Black;
            this.uiTextBoxProductName.Location = new Point(227, 157);
            this.uiTextBoxProductName.Margin = new Padding(4, 5, 4, 5);
            this.uiTextBoxProductName.MinimumSize = new Size(1, 16);
            this.uiTextBoxProductName.Name = "uiTextBoxProductName";
            this.uiTextBoxProductName.Size = new Size(150, 26);
            this.uiTextBoxProductName.TabIndex = 12;
            this.uiTextBoxProductName.Text = "新产品";
            this.uiTextBoxProductName.TextChanged += new EventHandler(this.uiTextBoxProductName_TextChanged);
            // 
            // uiComboBoxProducts
            // 
            this.uiComboBoxProducts.FormattingEnabled = true;
            this.uiComboBoxProducts.Location = new Point(226, 95);
            this.uiComboBoxProducts.Name = "uiComboBoxProducts";
            this.uiComboBoxProducts.Size = new Size(151, 25);
            this.uiComboBoxProducts.TabIndex = 13;
            this.uiComboBoxProducts.MouseClick += new MouseEventHandler(this.uiComboBoxProducts_MouseClick);
            // 
            // btnDel
            // 
            this.btnDel.Customization = "7e3t//Ly8v/r6+v/5ubm/+vr6//f39//p6en/zw8PP8UFBT/gICA/w==";
            this.btnDel.Font = new Font("宋体", 12F);
            this.btnDel.Image = null;
            this.btnDel.Location = new Point(389, 89);
            this.btnDel.MinimumSize = new Size(1, 1);
            this.btnDel.Name = "btnDel";
            this.btnDel.NoRounding = false;
            this.btnDel.Size = new Size(100, 35);
            this.btnDel.TabIndex = 14;
            this.btnDel.Text = "删除";
            this.btnDel.Transparent = false;
            // 
            // CreateProductForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(507, 309);
            this.ControlBox = false;
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.uiComboBoxProducts);
            this.Controls.Add(this.uiTextBoxProductName);
            this.Controls.Add(this.uiButtonTest);
            this.Controls.Add(this.uiButtonCreate);
            this.Controls.Add(this.uiButtonCancel);
            this.Controls.Add(this.uiLabel2);
            this.Controls.Add(this.uiLabel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateProductForm";
            this.Padding = new Padding(0);
            this.Text = "创建产品";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
