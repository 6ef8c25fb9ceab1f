/*
 * Checks that ControlStateManager, built on a TableLayoutPanel, finds named controls both directly
 * in the table and inside a nested Panel, and reads text, check state, combo text, index and items
 * from them. It also pins the value each getter returns for a name that matches no control: null,
 * an empty string, -1 or an empty item list.
 */
using MyVision.Forms.Pages;

namespace MyVision.Tests;

public class ControlStateManagerTests
{
    [Fact]
    public void ReadsNamedControls_NestedOnesToo_AndNothingForAnUnknownName()
    {
        var table = new TableLayoutPanel();
        var panel = new Panel();
        var combo = new ComboBox { Name = "cmbKind" };
        combo.Items.AddRange(new object[] { "甲", "乙" });
        panel.Controls.Add(combo);
        table.Controls.Add(new TextBox { Name = "txtPath", Text = @"D:\CSV" });
        table.Controls.Add(new CheckBox { Name = "chkSave", Checked = true });
        table.Controls.Add(panel);
        // The index is selected before the manager is built, so the expected combo text is the
        // second item, 乙.
        combo.SelectedIndex = 1;

        var manager = new ControlStateManager(table);
        Assert.Equal(@"D:\CSV", manager.GetTextBoxValue("txtPath"));
        Assert.True(manager.GetCheckBoxState("chkSave"));
        Assert.Equal("乙", manager.GetComboBoxText("cmbKind"));
        Assert.Equal(1, manager.GetComboBoxSelectedIndex("cmbKind"));
        Assert.Equal(new object[] { "甲", "乙" }, manager.GetComboBoxItems("cmbKind"));

        Assert.Null(manager.GetTextBoxValue("无此控件"));
        Assert.Null(manager.GetCheckBoxState("无此控件"));
        Assert.Equal(string.Empty, manager.GetComboBoxText("无此控件"));
        Assert.Equal(-1, manager.GetComboBoxSelectedIndex("无此控件"));
        Assert.Empty(manager.GetComboBoxItems("无此控件"));
        Assert.Null(manager.GetComboBoxState("无此控件"));
    }
}
