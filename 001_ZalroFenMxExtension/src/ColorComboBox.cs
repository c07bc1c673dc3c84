/*
 * Shows a drop-down of colour swatches: the list holds ColorComboItem entries followed by one text
 * entry, "Custom...", which stays last while colours are added through AddColor. Picking that text
 * entry opens a colour dialog from OnSelectedIndexChanged, adds the chosen colour just above it
 * and moves the selection back onto a colour. _Selected remembers the last colour index chosen, so
 * a cancelled dialog restores it and SelectedColor can read it. OnDrawItem paints colour entries
 * as outlined swatches and the text entry as plain text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZalroFen.MxExtension
{
    public class ColorComboBox : ComboBox
    {
        /// <summary>
        /// Pairs a colour with a SolidBrush made once in the constructor, so OnDrawItem reuses the
        /// same brush on every repaint.
        /// </summary>
        private class ColorComboItem
        {
            private Color _Color;
            private Brush _Brush;
            public ColorComboItem(Color color)
            {
                _Color = color;
                _Brush = new SolidBrush(color);
            }

            public Color Color
            {
                get { return _Color; }
            }
            public Brush Brush
            {
                get { return _Brush; }
            }
        }

        /// <summary>
        /// Index of the last colour entry selected; -1 until the first selection, and
        /// OnSelectedIndexChanged never stores the index of the text entry here.
        /// </summary>
        private int _Selected = -1;

        public ColorComboBox()
        {
            this.ForeColor = Color.Black;
            // DropDownList stops the user from typing text, and OwnerDrawFixed sends the painting
            // of every item to OnDrawItem.
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawFixed;
            if (!this.DesignMode)
            {
                FillDefaultColors();
            }
        }


        /// <summary>
        /// Adds a custom color to the list
        /// </summary>
        /// <param name="color">The color to add</param>
        public void AddColor(Color color)
        {
            // Inserting at Count - 1 keeps the text entry last and the colours in call order: with
            // only "Custom..." present, White goes to 0, then Pink to 1, leaving "Custom..." at 2.
            // On an empty list Count - 1 is -1 and Insert throws.
            Items.Insert(Items.Count - 1, new ColorComboItem(color));
        }

        /// <summary>
        /// Shows a color dialog and adds the selected color to the list
        /// </summary>
        private void AddCustomColor()
        {
            ColorDialog dlg = new ColorDialog();
            dlg.Color = Color.Black;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                AddColor(dlg.Color);
                // The new colour sits just above the text entry, at Count - 2;
                // OnSelectedIndexChanged then selects it. A cancelled dialog leaves _Selected on
                // the previous colour.
                _Selected = Items.Count - 2;
            }
        }

        /// <summary>
        /// Adds the default colors to the list
        /// </summary>
        private void FillDefaultColors()
        {
            if (!this.DesignMode)
            {
                Items.Clear();
                // Added first so the AddColor calls that follow, which insert before the last
                // entry, leave it at the end.
                Items.Add("Custom...");
                AddColor(Color.White);
                AddColor(Color.Pink);
                AddColor(Color.Red);
                AddColor(Color.DarkRed);
                AddColor(Color.Brown);
                AddColor(Color.Purple);
                AddColor(Color.LightBlue);
                AddColor(Color.Turquoise);
                AddColor(Color.Blue);
                AddColor(Color.DarkBlue);
                AddColor(Color.Yellow);
                AddColor(Color.LightGreen);
                AddColor(Color.Green);
                AddColor(Color.DarkGreen);
                AddColor(Color.LightGray);
                AddColor(Color.Gray);
                AddColor(Color.DarkGray);
                AddColor(Color.DimGray);
                AddColor(Color.Black);

                // Selecting White raises OnSelectedIndexChanged, which sets _Selected to 0.
                this.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Gets a color from the list
        /// </summary>
        /// <param name="index">The index of the color to get. Don't pass the index of the custom color.</param>
        /// <returns>The color at the index</returns>
        public Color GetColor(int index)
        {
            // The cast throws InvalidCastException when the index holds the "Custom..." text
            // entry.
            ColorComboItem cci = (ColorComboItem)Items[index];
            return cci.Color;
        }

        /// <summary>
        /// Sets a color in the list
        /// </summary>
        /// <param name="index">The index of the color to set. Don't pass the index of the custom color.</param>
        /// <param name="color">The color to to set it to</param>
        public void SetColor(int index, Color color)
        {
            ColorComboItem cci = new ColorComboItem(color);
            Items[index] = cci;
        }

        /// <summary>
        /// Gets or sets the currently selected color
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                // The upper bound excludes the last index, the text entry; with no selection yet
                // the getter returns White.
                if (_Selected >= 0 && _Selected < Items.Count - 1)
                {
                    return ((ColorComboItem)Items[_Selected]).Color;
                }

                return Color.White;
            }
            set
            {
                if (!this.DesignMode)
                {
                    foreach (object o in Items)
                    {
                        if (o is ColorComboItem)
                        {
                            ColorComboItem cci = o as ColorComboItem;
                            // Comparing ARGB values lets a named colour match an equal unnamed
                            // one, such as Color.Red and Color.FromArgb(255, 0, 0).
                            if (cci.Color.ToArgb() == value.ToArgb())
                            {
                                SelectedItem = o;
                                return;
                            }
                        }
                    }

                    // A colour not yet listed is added above the text entry and selected; in
                    // design mode the setter does nothing.
                    AddColor(value);
                    SelectedIndex = Items.Count - 2;
                }
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {

            if (e.Index >= 0 && e.Index < Items.Count)
            {
                Rectangle rc = e.Bounds;
                object item = Items[e.Index];
                if (item is ColorComboItem)
                {
                    ColorComboItem cci = (ColorComboItem)item;
                    e.DrawBackground();
                    // A 100 by 16 item at (0, 0) becomes a 92 by 14 rectangle at (4, 1), and then
                    // a 92 by 13 swatch.
                    rc.Inflate(-4, -1);
                    rc.Height -= 1;
                    e.Graphics.FillRectangle(cci.Brush, rc);
                    e.Graphics.DrawRectangle(Pens.Black, rc);
                }
                else
                {
                    e.DrawBackground();
                    e.Graphics.DrawString(item.ToString(), Font, Brushes.Black, rc.Left, rc.Top);
                }
            }
            else
            {
                // Indexes outside the list, such as -1, are left to the base drawing.
                base.OnDrawItem(e);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (!this.DesignMode)
            {
                // Setting SelectedIndex back to _Selected re-enters this method with a colour
                // index, so that call stores it in _Selected.
                if (SelectedIndex == Items.Count - 1)
                {
                    AddCustomColor();
                    SelectedIndex = _Selected;
                }
                else
                {
                    _Selected = SelectedIndex;
                }
            }
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
        }
    }
}
