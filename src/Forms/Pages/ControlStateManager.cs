/*
 * Looks up named WinForms controls under one TableLayoutPanel and reads their current values. The
 * constructor walks the panel's control tree once into a dictionary keyed by name. Every getter
 * goes through GetControl, so controls added or renamed later stay unseen until RefreshControlMap
 * rebuilds the map. Getters return a fallback value rather than throwing when a name is unknown or
 * the control has another type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MyVision.Forms.Pages
{
    public class ControlStateManager
    {
        private readonly Dictionary<string, Control> _controlMap = new();
        private readonly TableLayoutPanel _tablePanel;

        public ControlStateManager(TableLayoutPanel tablePanel)
        {
            _tablePanel = tablePanel;
            BuildControlMap();
        }

        /// <summary>
        /// Walks the tree depth-first. Unnamed controls are skipped, but their children are still
        /// visited, and a later control with a duplicate name replaces the earlier entry.
        /// </summary>
        private void BuildControlMap(Control parent = null)
        {
            parent = parent ?? _tablePanel;
            
            foreach (Control control in parent.Controls)
            {
                if (!string.IsNullOrEmpty(control.Name))
                {
                    _controlMap[control.Name] = control;
                }
                
                if (control.HasChildren)
                {
                    BuildControlMap(control);
                }
            }
        }

        /// <summary>
        /// Returns null both for an unknown name and for a control of another type, because the as
        /// cast fails without throwing.
        /// </summary>
        public T GetControl<T>(string name) where T : Control
        {
            return _controlMap.TryGetValue(name, out var control) ? control as T : null;
        }

        public string GetTextBoxValue(string name)
        {
            return GetControl<TextBox>(name)?.Text;
        }

        public bool? GetCheckBoxState(string name)
        {
            return GetControl<CheckBox>(name)?.Checked;
        }

        /// <summary>
        /// Returns the selected item's text rather than typed text, and an empty string when
        /// nothing is selected or the combo box is missing.
        /// </summary>
        public string GetComboBoxText(string comboBoxName)
        {
            var comboBox = GetControl<ComboBox>(comboBoxName);
            return comboBox?.SelectedItem?.ToString() ?? string.Empty;
        }

        public int GetComboBoxSelectedIndex(string comboBoxName)
        {
            var comboBox = GetControl<ComboBox>(comboBoxName);
            return comboBox?.SelectedIndex ?? -1;
        }

        public List<object> GetComboBoxItems(string comboBoxName)
        {
            var comboBox = GetControl<ComboBox>(comboBoxName);
            return comboBox?.Items.Cast<object>().ToList() ?? new List<object>();
        }

        /// <summary>
        /// Items is copied into a new list, so the snapshot keeps its item set if the combo box's
        /// items change later.
        /// </summary>
        public ComboBoxState GetComboBoxState(string comboBoxName)
        {
            var comboBox = GetControl<ComboBox>(comboBoxName);
            if (comboBox == null) return null;

            return new ComboBoxState
            {
                Items = comboBox.Items.Cast<object>().ToList(),
                SelectedIndex = comboBox.SelectedIndex,
                SelectedItem = comboBox.SelectedItem,
                Text = comboBox.Text
            };
        }

        /// <summary>
        /// Clearing first keeps controls that were removed from the panel from lingering in the
        /// map.
        /// </summary>
        public void RefreshControlMap()
        {
            _controlMap.Clear();
            BuildControlMap();
        }
    }

    public class ComboBoxState
    {
        public List<object> Items { get; set; }
        public int SelectedIndex { get; set; }
        public object SelectedItem { get; set; }
        public string Text { get; set; }
    }
}
