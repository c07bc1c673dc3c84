/*
 * Pairs a value with display text, so a WinForms ComboBox shows the text while callers work with
 * the value. GetSelectedValue and SelectValue convert between a combo's items and plain values,
 * whether or not an item is wrapped.
 */
using System;
using System.Windows.Forms;

namespace ZalroFen.MxExtension
{
    public class ComboItem
    {
        private string _Text;
        private object _Value;

        public ComboItem(object value, string text)
        {
            _Text = text;
            _Value = value;
        }

        public string Text 
        { 
            get
            {
                return _Text;
            }
        }

        public object Value 
        { 
            get
            {
                return _Value;
            }
        }

        /// <summary>
        /// A ComboBox shows its items through ToString, so returning the text makes the list
        /// display it instead of the type name.
        /// </summary>
        public override string ToString()
        {
            return _Text;
        }

        public static object GetSelectedValue(ComboBox cbo)
        {
            if (cbo.SelectedItem is ComboItem)
            {
                return ((ComboItem)(cbo.SelectedItem)).Value;
            }
            else
            {
                return cbo.SelectedItem;
            }
        }

        /// <summary>
        /// Selects the first item that matches; if nothing matches, the current selection stays as
        /// it is.
        /// </summary>
        public static void SelectValue(ComboBox cbo, object value)
        {
            foreach (object item in cbo.Items)
            {
                if (item is ComboItem)
                {
                    // Reference equality alone misses boxed values: boxed 5 against boxed 5 fails
                    // ==, so Equals is tried as well. The null check means a null Value matches
                    // only a null argument.
                    if (((ComboItem)(item)).Value == value || (((ComboItem)(item)).Value != null && ((ComboItem)(item)).Value.Equals(value)))
                    {
                        cbo.SelectedItem = item;
                        return;
                    }
                }
                else
                {
                    if (item == value || item.Equals(value))
                    {
                        cbo.SelectedItem = item;
                        return;
                    }
                }
            }
        }

        
    }
    
}
