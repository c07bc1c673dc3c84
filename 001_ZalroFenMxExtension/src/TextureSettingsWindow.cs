/*
 * Drives a modal dialog that edits a copy of an ExportMaterial's texture settings: stretch or tile
 * per axis, unit, width, height and a locked aspect ratio. OnLoad copies the settings into the
 * controls and draws a preview, and each control handler writes its value back into the copy and
 * redraws. While the code itself sets control values, _IgnoreControls is raised so those handlers
 * skip the write-back. With the ratio locked, the height is recomputed from the width and the
 * preview image's width-to-height ratio. The caller sets Material before showing the dialog and
 * reads it back after OK.
 */
namespace ZalroFen.MxExtension
{
    using ZalroFen.Shared;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class TextureSettingsWindow : Form
    {
        private IContainer components = null;
        /// <summary>
        /// Set only while code fills controls, so the ValueChanged and CheckedChanged handlers it
        /// triggers neither overwrite the material nor redraw.
        /// </summary>
        private bool _IgnoreControls;
        private PictureBox pctPreview;
        private RadioButton rdoHStretch;
        private RadioButton rdoHTile;
        private NumericUpDown udWidth;
        private Label label1;
        private Label label2;
        private NumericUpDown udHeight;
        private Label label3;
        private ComboBox cboUnits;
        private CheckBox chkLockRatio;
        private Button btnOK;
        private Button btnCancel;
        /// <summary>
        /// Image width divided by height, taken by ShowPreview; stays 1 until an image is found, so
        /// with no image a locked height equals the width.
        /// </summary>
        private float _Ratio = 1f;
        private TrackBar trkZoom;
        private Label label4;
        private ExportMaterial _Material;
        private GroupBox grpHorizontal;
        private GroupBox grpVertical;
        private RadioButton rdoVTile;
        private RadioButton rdoVStretch;

        public TextureSettingsWindow()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextureSettingsWindow));
            this.rdoHStretch = new System.Windows.Forms.RadioButton();
            this.rdoHTile = new System.Windows.Forms.RadioButton();
            this.udWidth = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.udHeight = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.cboUnits = new System.Windows.Forms.ComboBox();
            this.chkLockRatio = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pctPreview = new System.Windows.Forms.PictureBox();
            this.trkZoom = new System.Windows.Forms.TrackBar();
            this.label4 = new System.Windows.Forms.Label();
            this.grpHorizontal = new System.Windows.Forms.GroupBox();
            this.grpVertical = new System.Windows.Forms.GroupBox();
            this.rdoVTile = new System.Windows.Forms.RadioButton();
            this.rdoVStretch = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.udWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctPreview)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkZoom)).BeginInit();
            this.grpHorizontal.SuspendLayout();
            this.grpVertical.SuspendLayout();
            this.SuspendLayout();
            // 
            // rdoHStretch
            // 
            this.rdoHStretch.AutoSize = true;
            this.rdoHStretch.Location = new System.Drawing.Point(8, 16);
            this.rdoHStretch.Name = "rdoHStretch";
            this.rdoHStretch.Size = new System.Drawing.Size(180, 17);
            this.rdoHStretch.TabIndex = 0;
            this.rdoHStretch.TabStop = true;
            this.rdoHStretch.Text = "Stretch the image to fill the target";
            this.rdoHStretch.UseVisualStyleBackColor = true;
            this.rdoHStretch.CheckedChanged += new System.EventHandler(this.rdoHStretch_CheckedChanged);
            // 
            // rdoHTile
            // 
            this.rdoHTile.AutoSize = true;
            this.rdoHTile.Location = new System.Drawing.Point(8, 40);
            this.rdoHTile.Name = "rdoHTile";
            this.rdoHTile.Size = new System.Drawing.Size(146, 17);
            this.rdoHTile.TabIndex = 1;
            this.rdoHTile.TabStop = true;
            this.rdoHTile.Text = "Tile the image horizontally";
            this.rdoHTile.UseVisualStyleBackColor = true;
            this.rdoHTile.CheckedChanged += new System.EventHandler(this.rdoHTile_CheckedChanged);
            // 
            // udWidth
            // 
            this.udWidth.DecimalPlaces = 2;
            this.udWidth.Enabled = false;
            this.udWidth.Location = new System.Drawing.Point(104, 64);
            this.udWidth.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.udWidth.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            this.udWidth.Name = "udWidth";
            this.udWidth.Size = new System.Drawing.Size(72, 20);
            this.udWidth.TabIndex = 2;
            this.udWidth.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.udWidth.ValueChanged += new System.EventHandler(this.udWidth_ValueChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 20);
            this.label1.TabIndex = 4;
            this.label1.Text = "Texture Width";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(24, 64);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 20);
            this.label2.TabIndex = 6;
            this.label2.Text = "Texture Height";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // udHeight
            // 
            this.udHeight.DecimalPlaces = 2;
            this.udHeight.Enabled = false;
            this.udHeight.Location = new System.Drawing.Point(104, 64);
            this.udHeight.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.udHeight.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            this.udHeight.Name = "udHeight";
            this.udHeight.Size = new System.Drawing.Size(72, 20);
            this.udHeight.TabIndex = 2;
            this.udHeight.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.udHeight.ValueChanged += new System.EventHandler(this.udHeight_ValueChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(308, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(52, 20);
            this.label3.TabIndex = 7;
            this.label3.Text = "Units";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboUnits
            // 
            this.cboUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUnits.FormattingEnabled = true;
            this.cboUnits.Items.AddRange(new object[] {
            "Feet",
            "Meters"});
            this.cboUnits.Location = new System.Drawing.Point(360, 12);
            this.cboUnits.Name = "cboUnits";
            this.cboUnits.Size = new System.Drawing.Size(73, 21);
            this.cboUnits.TabIndex = 0;
            this.cboUnits.SelectedIndexChanged += new System.EventHandler(this.cboUnits_SelectedIndexChanged);
            // 
            // chkLockRatio
            // 
            this.chkLockRatio.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkLockRatio.Checked = true;
            this.chkLockRatio.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLockRatio.Location = new System.Drawing.Point(308, 36);
            this.chkLockRatio.Name = "chkLockRatio";
            this.chkLockRatio.Size = new System.Drawing.Size(124, 17);
            this.chkLockRatio.TabIndex = 1;
            this.chkLockRatio.Text = "Lock Aspect Ratio";
            this.chkLockRatio.UseVisualStyleBackColor = true;
            this.chkLockRatio.CheckedChanged += new System.EventHandler(this.chkLockRatio_CheckedChanged);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.Location = new System.Drawing.Point(180, 271);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(260, 271);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // pctPreview
            // 
            this.pctPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pctPreview.Location = new System.Drawing.Point(44, 8);
            this.pctPreview.Name = "pctPreview";
            this.pctPreview.Size = new System.Drawing.Size(258, 258);
            this.pctPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctPreview.TabIndex = 0;
            this.pctPreview.TabStop = false;
            // 
            // trkZoom
            // 
            this.trkZoom.LargeChange = 10;
            this.trkZoom.Location = new System.Drawing.Point(4, 24);
            this.trkZoom.Maximum = 100;
            this.trkZoom.Minimum = 1;
            this.trkZoom.Name = "trkZoom";
            this.trkZoom.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trkZoom.Size = new System.Drawing.Size(45, 240);
            this.trkZoom.TabIndex = 12;
            this.trkZoom.TickFrequency = 10;
            this.trkZoom.Value = 10;
            this.trkZoom.Scroll += new System.EventHandler(this.trkZoom_Scroll);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(34, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Zoom";
            // 
            // grpHorizontal
            // 
            this.grpHorizontal.Controls.Add(this.udWidth);
            this.grpHorizontal.Controls.Add(this.label1);
            this.grpHorizontal.Controls.Add(this.rdoHTile);
            this.grpHorizontal.Controls.Add(this.rdoHStretch);
            this.grpHorizontal.Location = new System.Drawing.Point(304, 64);
            this.grpHorizontal.Name = "grpHorizontal";
            this.grpHorizontal.Size = new System.Drawing.Size(208, 92);
            this.grpHorizontal.TabIndex = 2;
            this.grpHorizontal.TabStop = false;
            this.grpHorizontal.Text = "Horizontal Mapping";
            // 
            // grpVertical
            // 
            this.grpVertical.Controls.Add(this.rdoVTile);
            this.grpVertical.Controls.Add(this.rdoVStretch);
            this.grpVertical.Controls.Add(this.udHeight);
            this.grpVertical.Controls.Add(this.label2);
            this.grpVertical.Location = new System.Drawing.Point(304, 156);
            this.grpVertical.Name = "grpVertical";
            this.grpVertical.Size = new System.Drawing.Size(208, 100);
            this.grpVertical.TabIndex = 3;
            this.grpVertical.TabStop = false;
            this.grpVertical.Text = "Vertical Mapping";
            // 
            // rdoVTile
            // 
            this.rdoVTile.AutoSize = true;
            this.rdoVTile.Location = new System.Drawing.Point(8, 40);
            this.rdoVTile.Name = "rdoVTile";
            this.rdoVTile.Size = new System.Drawing.Size(135, 17);
            this.rdoVTile.TabIndex = 1;
            this.rdoVTile.TabStop = true;
            this.rdoVTile.Text = "Tile the image vertically";
            this.rdoVTile.UseVisualStyleBackColor = true;
            this.rdoVTile.CheckedChanged += new System.EventHandler(this.rdoVTile_CheckedChanged);
            // 
            // rdoVStretch
            // 
            this.rdoVStretch.AutoSize = true;
            this.rdoVStretch.Location = new System.Drawing.Point(8, 16);
            this.rdoVStretch.Name = "rdoVStretch";
            this.rdoVStretch.Size = new System.Drawing.Size(180, 17);
            this.rdoVStretch.TabIndex = 0;
            this.rdoVStretch.TabStop = true;
            this.rdoVStretch.Text = "Stretch the image to fill the target";
            this.rdoVStretch.UseVisualStyleBackColor = true;
            this.rdoVStretch.CheckedChanged += new System.EventHandler(this.rdoVStretch_CheckedChanged);
            // 
            // TextureSettingsWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(515, 300);
            this.Controls.Add(this.grpVertical);
            this.Controls.Add(this.pctPreview);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.trkZoom);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkLockRatio);
            this.Controls.Add(this.cboUnits);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.grpHorizontal);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextureSettingsWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Texture Properties";
            ((System.ComponentModel.ISupportInitialize)(this.udWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctPreview)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trkZoom)).EndInit();
            this.grpHorizontal.ResumeLayout(false);
            this.grpHorizontal.PerformLayout();
            this.grpVertical.ResumeLayout(false);
            this.grpVertical.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The setter keeps a clone, so edits made here stay off the caller's object until the
        /// caller reads this property back. A null value throws at Clone.
        /// </summary>
        public ExportMaterial Material
        {
            get
            {
                return this._Material;
            }
            set
            {
                this._Material = value.Clone();
            }
        }

        /// <summary>
        /// Only feet and meters map to a list index. Any other unit leaves the combo box on its
        /// current selection. Width and height must lie within the up-downs' range of 0.01 to
        /// 100000, or assigning Value throws.
        /// </summary>
        private void ShowTexture()
        {
            this._IgnoreControls = true;
            if (this._Material.TextureSettings.XScaleMode == ExportTextureMode.Stretch)
            {
                this.rdoHStretch.Checked = true;
            }
            else
            {
                this.rdoHTile.Checked = true;
            }
            if (this._Material.TextureSettings.YScaleMode == ExportTextureMode.Stretch)
            {
                this.rdoVStretch.Checked = true;
            }
            else
            {
                this.rdoVTile.Checked = true;
            }
            if (this._Material.TextureSettings.Unit == ExportTextureUnit.Feet)
            {
                this.cboUnits.SelectedIndex = 0;
            }
            else if (this._Material.TextureSettings.Unit == ExportTextureUnit.Meters)
            {
                this.cboUnits.SelectedIndex = 1;
            }
            this.udWidth.Value = (decimal) this._Material.TextureSettings.Width;
            this.udHeight.Value = (decimal) this._Material.TextureSettings.Height;
            // Runs chkLockRatio_CheckedChanged, which enables or disables the height box even with
            // the guard raised.
            this.chkLockRatio.Checked = this._Material.TextureSettings.LockRatio;
            this._IgnoreControls = false;
        }

        /// <summary>
        /// The trackbar value, from 1 to 100, is used as the zoom on both axes. The preview is
        /// asked for two pixels less than the box in each direction, and the box has a single-line
        /// border.
        /// </summary>
        private void ShowPreview()
        {
            float zoom = (float) this.trkZoom.Value;
            Image image = this._Material.GetImage();
            if (image != null)
            {
                this._Ratio = ((float) image.Width) / ((float) image.Height);
            }
            // The ratio is refreshed before the preview is made, so an ApplyRatio that follows
            // uses the current image.
            this.pctPreview.Image = this._Material.MakePreview(zoom, zoom, this.pctPreview.Width - 2, this.pctPreview.Height - 2);
        }

        private void ApplyRatio()
        {
            // Height follows width through the image ratio: width 10 at ratio 2 gives height 5.
            this._Material.TextureSettings.Height = this._Material.TextureSettings.Width / this._Ratio;
            // Keeps udHeight_ValueChanged from writing the height back and redrawing a second
            // time.
            this._IgnoreControls = true;
            this.udHeight.Value = (decimal) this._Material.TextureSettings.Height;
            this._IgnoreControls = false;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog. Cancel closes through the button's own
            // DialogResult.
            base.DialogResult = DialogResult.OK;
        }

        private void cboUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this._IgnoreControls)
            {
                // Index 0 and 1 follow the order of the Feet and Meters items.
                if (this.cboUnits.SelectedIndex == 0)
                {
                    this._Material.TextureSettings.Unit = ExportTextureUnit.Feet;
                }
                else if (this.cboUnits.SelectedIndex == 1)
                {
                    this._Material.TextureSettings.Unit = ExportTextureUnit.Meters;
                }
                this.ShowPreview();
            }
        }

        private void chkLockRatio_CheckedChanged(object sender, EventArgs e)
        {
            this.udHeight.Enabled = !this.chkLockRatio.Checked;
            if (!this._IgnoreControls)
            {
                this._Material.TextureSettings.LockRatio = this.chkLockRatio.Checked;
                // Turning the lock on brings the height back in line with the current width right
                // away.
                if (this._Material.TextureSettings.LockRatio)
                {
                    this.ApplyRatio();
                }
                this.ShowPreview();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if ((disposing && (this.components != null)))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The order matters: ShowTexture fills the controls under the guard, ShowPreview then
            // takes the image ratio, and only then can ApplyRatio use that ratio.
            this.ShowTexture();
            this.ShowPreview();
            if (this._Material.TextureSettings.LockRatio)
            {
                this.ApplyRatio();
            }
            base.OnLoad(e);
        }

        private void rdoHStretch_CheckedChanged(object sender, EventArgs e)
        {
            if (!this._IgnoreControls)
            {
                this._Material.TextureSettings.XScaleMode = ExportTextureMode.Stretch;
                this.ShowPreview();
            }
        }

        private void rdoHTile_CheckedChanged(object sender, EventArgs e)
        {
            // Updated outside the guard, so the width box follows the radio button even while
            // ShowTexture is filling controls.
            this.udWidth.Enabled = this.rdoHTile.Checked;
            if (!this._IgnoreControls)
            {
                this._Material.TextureSettings.XScaleMode = ExportTextureMode.Tile;
                this.ShowPreview();
            }
        }

        private void rdoVStretch_CheckedChanged(object sender, EventArgs e)
        {
            if (!this._IgnoreControls)
            {
                this._Material.TextureSettings.YScaleMode = ExportTextureMode.Stretch;
                this.ShowPreview();
            }
        }

        private void rdoVTile_CheckedChanged(object sender, EventArgs e)
        {
            // The height box is editable only when tiling vertically with the ratio unlocked.
            this.udHeight.Enabled = this.rdoVTile.Checked && !this.chkLockRatio.Checked;
            if (!this._IgnoreControls)
            {
                this._Material.TextureSettings.YScaleMode = ExportTextureMode.Tile;
                this.ShowPreview();
            }
        }

        private void trkZoom_Scroll(object sender, EventArgs e)
        {
            if (!this._IgnoreControls)
            {
                this.ShowPreview();
            }
        }

        private void udHeight_ValueChanged(object sender, EventArgs e)
        {
            if (!this._IgnoreControls)
            {
                this._Material.TextureSettings.Height = (float) this.udHeight.Value;
                this.ShowPreview();
            }
        }

        private void udWidth_ValueChanged(object sender, EventArgs e)
        {
            if (!this._IgnoreControls)
            {
                this._Material.TextureSettings.Width = (float) this.udWidth.Value;
                // With the lock on, a new width drives the height. Width 12 at ratio 1.5 gives
                // height 8.
                if (this._Material.TextureSettings.LockRatio)
                {
                    this.ApplyRatio();
                }
                this.ShowPreview();
            }
        }
    }
}
