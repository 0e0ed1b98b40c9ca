/*
 * The suite's combo box. Its items are RadComboBoxItem: DataSource makes one per element of the list (Text
 * from FormatString or the element's ToString, Value the element), and SelectedValue is the Value of the
 * selected item.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace Quavinia.Common.Controls.CustomControls
{
    /// <summary>
    /// Wraps the standard combo box so that each entry is a RadComboBoxItem holding a display text
    /// and the original element. Assigning DataSource rebuilds the list and selects the first
    /// entry, and SelectedValue reads back the element stored in the selected item. DropDownStyle
    /// translates between the Telerik style and the WinForms one.
    /// </summary>
    public class ComboBox : System.Windows.Forms.ComboBox, ISupportInitialize
    {
        private object _dataSource;

        public string ThemeName { get; set; }

        public string FormatString { get; set; }

        public new object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                BeginUpdate();
                Items.Clear();
                // Null or any non-enumerable value leaves the list empty. A string is enumerable,
                // so it gives one item per character.
                if (value is IEnumerable)
                {
                    foreach (object o in (IEnumerable)value)
                    {
                        // With no FormatString, a null element gets an empty text. With "{0:F1}",
                        // the element 2.5 shows as "2.5".
                        string text = string.IsNullOrEmpty(FormatString) ? System.Convert.ToString(o) : string.Format(FormatString, o);
                        Items.Add(new RadComboBoxItem(text, o));
                    }
                }
                EndUpdate();
                // With no items, nothing is selected after the Clear.
                if (Items.Count > 0) SelectedIndex = 0;
            }
        }

        public new object SelectedValue
        {
            get
            {
                var item = SelectedItem as RadComboBoxItem;
                return item == null ? null : item.Value;
            }
        }

        public new RadDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
