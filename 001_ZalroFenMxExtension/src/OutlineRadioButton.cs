/*
 * Radio button that shows its checked state by filling with SelectedColor and drawing a one-pixel
 * black border, and returns to the caller's background colour when unchecked. SetFormat raises
 * _IgnoreChange around its own assignments so the BackColor override does not remember them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace ZalroFen.MxExtension
{
    class OutlineRadioButton : RadioButton
    {
        private bool _IgnoreChange = false;
        private System.Drawing.Color _SelectedColor;
        private System.Drawing.Color _BackColor;
        public OutlineRadioButton()
        {
            _BackColor = this.BackColor;
            _SelectedColor = System.Drawing.Color.LightSkyBlue;
        }

        public Color SelectedColor
        {
            get { return _SelectedColor; }
            set { _SelectedColor = value; }
        }

        /// <summary>
        /// Returns the colour being painted: the selected colour while checked, else the user's
        /// colour, which the setter keeps.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                if (!_IgnoreChange)
                {
                    _BackColor = value;
                }
                base.BackColor = value;
            }
        }
        private void SetFormat()
        {
            // Without the flag the setter would store the selected colour as the remembered
            // background, and the button could not go back to its own colour.
            _IgnoreChange = true;
            if (this.Checked)
            {

                this.BackColor = _SelectedColor;
            }
            else
            {
                this.BackColor = _BackColor;
            }
            _IgnoreChange = false;

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.Checked)
            {

                // Width - 1 and Height - 1 because a pen rectangle covers one pixel past its size;
                // a 100 by 20 button gets a border from (0, 0) to (99, 19).
                e.Graphics.DrawRectangle(Pens.Black,
                    new Rectangle(0, 0, this.Width - 1, this.Height - 1));
            }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // Formatting runs before base raises CheckedChanged, so handlers already see the new
            // colour.
            SetFormat();
            base.OnCheckedChanged(e);
        }
    }
}
