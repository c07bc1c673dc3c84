/*
 * Implements a three-tab settings dialog for exporting ArcMap maps to a 3D scene file. The
 * constructor takes an ExportScene. OnLoad calls ShowScene, which copies the scene's values into
 * the controls and fills the map list. When a map is selected, ShowMapSettings fills the terrain
 * and layer controls for it. All edits go to clones: map edits live on the list item tags, and
 * layer edits live in _editedLayerSettings. Apply copies these back into the scene and marks the
 * document dirty. In analysis mode, the first map stands for every map, and its terrain and layer
 * settings are copied to the matching layers of the other scenarios.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Data.OleDb;
using System.Data.Odbc;
using System.IO;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;

using ZalroFen.HelpServer;


namespace ZalroFen.MxExtension
{
    public class ExportSettingsWindow : System.Windows.Forms.Form
    {
        #region designer block

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView lstMaps;
        private System.Windows.Forms.ColumnHeader colMapName;
        private System.Windows.Forms.GroupBox grpTerrainLayer;
        private System.Windows.Forms.ComboBox cboTerrainLayer;
        private System.Windows.Forms.ListView lstLayers;
        private System.Windows.Forms.ColumnHeader colLayerName;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.Button btnLayerProperties;
        private System.Windows.Forms.ToolTip ToolTips;
        private System.Windows.Forms.ImageList Images;
        private System.Windows.Forms.Button btnDeleteLayerSettings;
        private System.Windows.Forms.TabControl Tabs;
        private System.Windows.Forms.TabPage tabMaps;
        private System.Windows.Forms.GroupBox grpMap;
        private System.Windows.Forms.TabPage tabGeneral;
        private System.Windows.Forms.GroupBox grpScenePath;
        private System.Windows.Forms.TextBox txtExportPath;
        private System.Windows.Forms.Button btnBrowseExportPath;
        private System.Windows.Forms.GroupBox grpBackground;
        private System.Windows.Forms.PictureBox pctSkyBack;
        private System.Windows.Forms.PictureBox pctSkyRight;
        private System.Windows.Forms.PictureBox pctSkyFront;
        private System.Windows.Forms.PictureBox pctSkyLeft;
        private System.Windows.Forms.Button btnBrowseSkybox;
        private System.Windows.Forms.TextBox txtSkybox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cboHeightField;
        private System.Windows.Forms.GroupBox grpMaps;
        private System.Windows.Forms.GroupBox grpLayers;
        private System.Windows.Forms.TabPage tabFiles;
        private System.Windows.Forms.GroupBox grpLayerData;
        private System.Windows.Forms.CheckBox chkCopyData;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkCopyFiles;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox grpSceneInfo;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RichTextBox txtDescription;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtAuthor;
        private System.Windows.Forms.CheckBox chkClipToTerrain;
        private System.Windows.Forms.GroupBox grpExportScene;
        private System.Windows.Forms.CheckBox chkUpdateScene;
        private System.Windows.Forms.Label lblExportScene;
        internal System.Windows.Forms.Button btnHelp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control and wires the event handlers. Several handlers check
        /// _ignoreControls, so values that the code sets here and in the Show/List methods do not
        /// count as user edits.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportSettingsWindow));
            this.lstMaps = new System.Windows.Forms.ListView();
            this.colMapName = new System.Windows.Forms.ColumnHeader();
            this.grpTerrainLayer = new System.Windows.Forms.GroupBox();
            this.chkClipToTerrain = new System.Windows.Forms.CheckBox();
            this.cboHeightField = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cboTerrainLayer = new System.Windows.Forms.ComboBox();
            this.btnDeleteLayerSettings = new System.Windows.Forms.Button();
            this.btnLayerProperties = new System.Windows.Forms.Button();
            this.lstLayers = new System.Windows.Forms.ListView();
            this.colLayerName = new System.Windows.Forms.ColumnHeader();
            this.Images = new System.Windows.Forms.ImageList(this.components);
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.ToolTips = new System.Windows.Forms.ToolTip(this.components);
            this.Tabs = new System.Windows.Forms.TabControl();
            this.tabGeneral = new System.Windows.Forms.TabPage();
            this.grpBackground = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnBrowseSkybox = new System.Windows.Forms.Button();
            this.txtSkybox = new System.Windows.Forms.TextBox();
            this.pctSkyBack = new System.Windows.Forms.PictureBox();
            this.pctSkyRight = new System.Windows.Forms.PictureBox();
            this.pctSkyFront = new System.Windows.Forms.PictureBox();
            this.pctSkyLeft = new System.Windows.Forms.PictureBox();
            this.grpScenePath = new System.Windows.Forms.GroupBox();
            this.btnBrowseExportPath = new System.Windows.Forms.Button();
            this.txtExportPath = new System.Windows.Forms.TextBox();
            this.grpSceneInfo = new System.Windows.Forms.GroupBox();
            this.txtDescription = new System.Windows.Forms.RichTextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtAuthor = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tabMaps = new System.Windows.Forms.TabPage();
            this.grpMaps = new System.Windows.Forms.GroupBox();
            this.grpMap = new System.Windows.Forms.GroupBox();
            this.grpLayers = new System.Windows.Forms.GroupBox();
            this.tabFiles = new System.Windows.Forms.TabPage();
            this.grpExportScene = new System.Windows.Forms.GroupBox();
            this.chkUpdateScene = new System.Windows.Forms.CheckBox();
            this.lblExportScene = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkCopyFiles = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.grpLayerData = new System.Windows.Forms.GroupBox();
            this.chkCopyData = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnHelp = new System.Windows.Forms.Button();
            this.grpTerrainLayer.SuspendLayout();
            this.Tabs.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            this.grpBackground.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctSkyBack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctSkyRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctSkyFront)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctSkyLeft)).BeginInit();
            this.grpScenePath.SuspendLayout();
            this.grpSceneInfo.SuspendLayout();
            this.tabMaps.SuspendLayout();
            this.grpMaps.SuspendLayout();
            this.grpMap.SuspendLayout();
            this.grpLayers.SuspendLayout();
            this.tabFiles.SuspendLayout();
            this.grpExportScene.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.grpLayerData.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstMaps
            // 
            this.lstMaps.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstMaps.CheckBoxes = true;
            this.lstMaps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colMapName});
            this.lstMaps.FullRowSelect = true;
            this.lstMaps.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstMaps.HideSelection = false;
            this.lstMaps.Location = new System.Drawing.Point(4, 16);
            this.lstMaps.MultiSelect = false;
            this.lstMaps.Name = "lstMaps";
            this.lstMaps.Size = new System.Drawing.Size(176, 317);
            this.lstMaps.TabIndex = 0;
            this.lstMaps.UseCompatibleStateImageBehavior = false;
            this.lstMaps.View = System.Windows.Forms.View.Details;
            this.lstMaps.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lstMaps_ItemChecked);
            this.lstMaps.SelectedIndexChanged += new System.EventHandler(this.lstMaps_SelectedIndexChanged);
            // 
            // colMapName
            // 
            this.colMapName.Text = "";
            this.colMapName.Width = 151;
            // 
            // grpTerrainLayer
            // 
            this.grpTerrainLayer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpTerrainLayer.Controls.Add(this.chkClipToTerrain);
            this.grpTerrainLayer.Controls.Add(this.cboHeightField);
            this.grpTerrainLayer.Controls.Add(this.label1);
            this.grpTerrainLayer.Controls.Add(this.cboTerrainLayer);
            this.grpTerrainLayer.Location = new System.Drawing.Point(4, 16);
            this.grpTerrainLayer.Name = "grpTerrainLayer";
            this.grpTerrainLayer.Size = new System.Drawing.Size(256, 101);
            this.grpTerrainLayer.TabIndex = 1;
            this.grpTerrainLayer.TabStop = false;
            this.grpTerrainLayer.Text = "Terrain Layer";
            // 
            // chkClipToTerrain
            // 
            this.chkClipToTerrain.Location = new System.Drawing.Point(8, 76);
            this.chkClipToTerrain.Name = "chkClipToTerrain";
            this.chkClipToTerrain.Size = new System.Drawing.Size(244, 24);
            this.chkClipToTerrain.TabIndex = 3;
            this.chkClipToTerrain.Text = "Clip layers to terrain extent";
            this.chkClipToTerrain.UseVisualStyleBackColor = true;
            this.chkClipToTerrain.CheckedChanged += new System.EventHandler(this.chkClipToTerrain_CheckedChanged);
            // 
            // cboHeightField
            // 
            this.cboHeightField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboHeightField.FormattingEnabled = true;
            this.cboHeightField.Location = new System.Drawing.Point(100, 48);
            this.cboHeightField.Name = "cboHeightField";
            this.cboHeightField.Size = new System.Drawing.Size(128, 21);
            this.cboHeightField.TabIndex = 2;
            this.cboHeightField.SelectedIndexChanged += new System.EventHandler(this.cboHeightField_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Height attribute";
            // 
            // cboTerrainLayer
            // 
            this.cboTerrainLayer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cboTerrainLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTerrainLayer.FormattingEnabled = true;
            this.cboTerrainLayer.Location = new System.Drawing.Point(8, 20);
            this.cboTerrainLayer.Name = "cboTerrainLayer";
            this.cboTerrainLayer.Size = new System.Drawing.Size(240, 21);
            this.cboTerrainLayer.TabIndex = 0;
            this.cboTerrainLayer.SelectedIndexChanged += new System.EventHandler(this.cboTerrainLayer_SelectedIndexChanged);
            // 
            // btnDeleteLayerSettings
            // 
            this.btnDeleteLayerSettings.Enabled = false;
            this.btnDeleteLayerSettings.Image = ZalroFen.MxExtension.Properties.Resources.Delete_16;
            this.btnDeleteLayerSettings.Location = new System.Drawing.Point(40, 16);
            this.btnDeleteLayerSettings.Name = "btnDeleteLayerSettings";
            this.btnDeleteLayerSettings.Size = new System.Drawing.Size(28, 28);
            this.btnDeleteLayerSettings.TabIndex = 1;
            this.ToolTips.SetToolTip(this.btnDeleteLayerSettings, "Remove Layer Settings");
            this.btnDeleteLayerSettings.UseVisualStyleBackColor = true;
            this.btnDeleteLayerSettings.Click += new System.EventHandler(this.btnDeleteLayerSettings_Click);
            // 
            // btnLayerProperties
            // 
            this.btnLayerProperties.Enabled = false;
            this.btnLayerProperties.Image = ZalroFen.MxExtension.Properties.Resources.Properties_16;
            this.btnLayerProperties.Location = new System.Drawing.Point(8, 16);
            this.btnLayerProperties.Name = "btnLayerProperties";
            this.btnLayerProperties.Size = new System.Drawing.Size(28, 28);
            this.btnLayerProperties.TabIndex = 1;
            this.ToolTips.SetToolTip(this.btnLayerProperties, "Edit Layer Settings");
            this.btnLayerProperties.UseVisualStyleBackColor = true;
            this.btnLayerProperties.Click += new System.EventHandler(this.btnLayerProperties_Click);
            // 
            // lstLayers
            // 
            this.lstLayers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstLayers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colLayerName});
            this.lstLayers.FullRowSelect = true;
            this.lstLayers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstLayers.HideSelection = false;
            this.lstLayers.Location = new System.Drawing.Point(4, 48);
            this.lstLayers.MultiSelect = false;
            this.lstLayers.Name = "lstLayers";
            this.lstLayers.Size = new System.Drawing.Size(248, 160);
            this.lstLayers.SmallImageList = this.Images;
            this.lstLayers.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstLayers.TabIndex = 2;
            this.lstLayers.UseCompatibleStateImageBehavior = false;
            this.lstLayers.View = System.Windows.Forms.View.Details;
            this.lstLayers.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstLayers_MouseDoubleClick);
            this.lstLayers.SelectedIndexChanged += new System.EventHandler(this.lstLayers_SelectedIndexChanged);
            this.lstLayers.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lstLayers_MouseDown);
            // 
            // colLayerName
            // 
            this.colLayerName.Text = "";
            this.colLayerName.Width = 223;
            // 
            // Images
            // 
            this.Images.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.Images.ImageSize = new System.Drawing.Size(16, 16);
            this.Images.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.Location = new System.Drawing.Point(121, 375);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(201, 375);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnApply
            // 
            this.btnApply.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnApply.Enabled = false;
            this.btnApply.Location = new System.Drawing.Point(281, 375);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 4;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // Tabs
            // 
            this.Tabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Tabs.Controls.Add(this.tabGeneral);
            this.Tabs.Controls.Add(this.tabMaps);
            this.Tabs.Controls.Add(this.tabFiles);
            this.Tabs.Location = new System.Drawing.Point(0, 0);
            this.Tabs.Name = "Tabs";
            this.Tabs.SelectedIndex = 0;
            this.Tabs.Size = new System.Drawing.Size(474, 369);
            this.Tabs.TabIndex = 5;
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.grpBackground);
            this.tabGeneral.Controls.Add(this.grpScenePath);
            this.tabGeneral.Controls.Add(this.grpSceneInfo);
            this.tabGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabGeneral.Size = new System.Drawing.Size(466, 343);
            this.tabGeneral.TabIndex = 1;
            this.tabGeneral.Text = "General";
            this.tabGeneral.UseVisualStyleBackColor = true;
            // 
            // grpBackground
            // 
            this.grpBackground.Controls.Add(this.label4);
            this.grpBackground.Controls.Add(this.btnBrowseSkybox);
            this.grpBackground.Controls.Add(this.txtSkybox);
            this.grpBackground.Controls.Add(this.pctSkyBack);
            this.grpBackground.Controls.Add(this.pctSkyRight);
            this.grpBackground.Controls.Add(this.pctSkyFront);
            this.grpBackground.Controls.Add(this.pctSkyLeft);
            this.grpBackground.Location = new System.Drawing.Point(4, 168);
            this.grpBackground.Name = "grpBackground";
            this.grpBackground.Size = new System.Drawing.Size(456, 168);
            this.grpBackground.TabIndex = 2;
            this.grpBackground.TabStop = false;
            this.grpBackground.Text = "Background";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 20);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(330, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Select the image that will be used as the background for your scene.";
            // 
            // btnBrowseSkybox
            // 
            this.btnBrowseSkybox.Location = new System.Drawing.Point(208, 38);
            this.btnBrowseSkybox.Name = "btnBrowseSkybox";
            this.btnBrowseSkybox.Size = new System.Drawing.Size(24, 24);
            this.btnBrowseSkybox.TabIndex = 5;
            this.btnBrowseSkybox.Text = "...";
            this.btnBrowseSkybox.UseVisualStyleBackColor = true;
            this.btnBrowseSkybox.Click += new System.EventHandler(this.btnBrowseSkybox_Click);
            // 
            // txtSkybox
            // 
            this.txtSkybox.Location = new System.Drawing.Point(8, 40);
            this.txtSkybox.Name = "txtSkybox";
            this.txtSkybox.ReadOnly = true;
            this.txtSkybox.Size = new System.Drawing.Size(196, 20);
            this.txtSkybox.TabIndex = 4;
            // 
            // pctSkyBack
            // 
            this.pctSkyBack.Location = new System.Drawing.Point(296, 68);
            this.pctSkyBack.Name = "pctSkyBack";
            this.pctSkyBack.Size = new System.Drawing.Size(96, 96);
            this.pctSkyBack.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctSkyBack.TabIndex = 3;
            this.pctSkyBack.TabStop = false;
            // 
            // pctSkyRight
            // 
            this.pctSkyRight.Location = new System.Drawing.Point(200, 68);
            this.pctSkyRight.Name = "pctSkyRight";
            this.pctSkyRight.Size = new System.Drawing.Size(96, 96);
            this.pctSkyRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctSkyRight.TabIndex = 2;
            this.pctSkyRight.TabStop = false;
            // 
            // pctSkyFront
            // 
            this.pctSkyFront.Location = new System.Drawing.Point(104, 68);
            this.pctSkyFront.Name = "pctSkyFront";
            this.pctSkyFront.Size = new System.Drawing.Size(96, 96);
            this.pctSkyFront.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctSkyFront.TabIndex = 1;
            this.pctSkyFront.TabStop = false;
            // 
            // pctSkyLeft
            // 
            this.pctSkyLeft.Location = new System.Drawing.Point(8, 68);
            this.pctSkyLeft.Name = "pctSkyLeft";
            this.pctSkyLeft.Size = new System.Drawing.Size(96, 96);
            this.pctSkyLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctSkyLeft.TabIndex = 0;
            this.pctSkyLeft.TabStop = false;
            // 
            // grpScenePath
            // 
            this.grpScenePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpScenePath.Controls.Add(this.btnBrowseExportPath);
            this.grpScenePath.Controls.Add(this.txtExportPath);
            this.grpScenePath.Location = new System.Drawing.Point(4, 4);
            this.grpScenePath.Name = "grpScenePath";
            this.grpScenePath.Size = new System.Drawing.Size(456, 48);
            this.grpScenePath.TabIndex = 1;
            this.grpScenePath.TabStop = false;
            this.grpScenePath.Text = "Export Path";
            // 
            // btnBrowseExportPath
            // 
            this.btnBrowseExportPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseExportPath.Location = new System.Drawing.Point(420, 18);
            this.btnBrowseExportPath.Name = "btnBrowseExportPath";
            this.btnBrowseExportPath.Size = new System.Drawing.Size(24, 24);
            this.btnBrowseExportPath.TabIndex = 1;
            this.btnBrowseExportPath.Text = "...";
            this.btnBrowseExportPath.UseVisualStyleBackColor = true;
            this.btnBrowseExportPath.Click += new System.EventHandler(this.btnBrowseExportPath_Click);
            // 
            // txtExportPath
            // 
            this.txtExportPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtExportPath.Location = new System.Drawing.Point(8, 20);
            this.txtExportPath.Name = "txtExportPath";
            this.txtExportPath.Size = new System.Drawing.Size(408, 20);
            this.txtExportPath.TabIndex = 0;
            this.txtExportPath.TextChanged += new System.EventHandler(this.txtExportPath_TextChanged);
            // 
            // grpSceneInfo
            // 
            this.grpSceneInfo.Controls.Add(this.txtDescription);
            this.grpSceneInfo.Controls.Add(this.label6);
            this.grpSceneInfo.Controls.Add(this.txtAuthor);
            this.grpSceneInfo.Controls.Add(this.label5);
            this.grpSceneInfo.Location = new System.Drawing.Point(4, 60);
            this.grpSceneInfo.Name = "grpSceneInfo";
            this.grpSceneInfo.Size = new System.Drawing.Size(456, 104);
            this.grpSceneInfo.TabIndex = 3;
            this.grpSceneInfo.TabStop = false;
            this.grpSceneInfo.Text = "Scene Information";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(76, 40);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.txtDescription.Size = new System.Drawing.Size(356, 56);
            this.txtDescription.TabIndex = 3;
            this.txtDescription.Text = "";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(8, 44);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(60, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Description";
            // 
            // txtAuthor
            // 
            this.txtAuthor.Location = new System.Drawing.Point(76, 16);
            this.txtAuthor.Name = "txtAuthor";
            this.txtAuthor.Size = new System.Drawing.Size(224, 20);
            this.txtAuthor.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 20);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(38, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Author";
            // 
            // tabMaps
            // 
            this.tabMaps.Controls.Add(this.grpMaps);
            this.tabMaps.Controls.Add(this.grpMap);
            this.tabMaps.Location = new System.Drawing.Point(4, 22);
            this.tabMaps.Name = "tabMaps";
            this.tabMaps.Padding = new System.Windows.Forms.Padding(3);
            this.tabMaps.Size = new System.Drawing.Size(466, 343);
            this.tabMaps.TabIndex = 0;
            this.tabMaps.Text = "Scenarios & Layers";
            this.tabMaps.UseVisualStyleBackColor = true;
            // 
            // grpMaps
            // 
            this.grpMaps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.grpMaps.Controls.Add(this.lstMaps);
            this.grpMaps.Location = new System.Drawing.Point(4, 4);
            this.grpMaps.Name = "grpMaps";
            this.grpMaps.Size = new System.Drawing.Size(184, 337);
            this.grpMaps.TabIndex = 3;
            this.grpMaps.TabStop = false;
            this.grpMaps.Text = "Scenarios";
            // 
            // grpMap
            // 
            this.grpMap.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpMap.Controls.Add(this.grpLayers);
            this.grpMap.Controls.Add(this.grpTerrainLayer);
            this.grpMap.Location = new System.Drawing.Point(192, 4);
            this.grpMap.Name = "grpMap";
            this.grpMap.Size = new System.Drawing.Size(268, 337);
            this.grpMap.TabIndex = 2;
            this.grpMap.TabStop = false;
            this.grpMap.Text = "Map";
            // 
            // grpLayers
            // 
            this.grpLayers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpLayers.Controls.Add(this.btnDeleteLayerSettings);
            this.grpLayers.Controls.Add(this.btnLayerProperties);
            this.grpLayers.Controls.Add(this.lstLayers);
            this.grpLayers.Location = new System.Drawing.Point(4, 121);
            this.grpLayers.Name = "grpLayers";
            this.grpLayers.Size = new System.Drawing.Size(256, 212);
            this.grpLayers.TabIndex = 4;
            this.grpLayers.TabStop = false;
            this.grpLayers.Text = "Layers";
            // 
            // tabFiles
            // 
            this.tabFiles.Controls.Add(this.grpExportScene);
            this.tabFiles.Controls.Add(this.groupBox1);
            this.tabFiles.Controls.Add(this.grpLayerData);
            this.tabFiles.Location = new System.Drawing.Point(4, 22);
            this.tabFiles.Name = "tabFiles";
            this.tabFiles.Size = new System.Drawing.Size(466, 343);
            this.tabFiles.TabIndex = 2;
            this.tabFiles.Text = "Files & Data";
            this.tabFiles.UseVisualStyleBackColor = true;
            // 
            // grpExportScene
            // 
            this.grpExportScene.Controls.Add(this.chkUpdateScene);
            this.grpExportScene.Controls.Add(this.lblExportScene);
            this.grpExportScene.Location = new System.Drawing.Point(4, 222);
            this.grpExportScene.Name = "grpExportScene";
            this.grpExportScene.Size = new System.Drawing.Size(456, 100);
            this.grpExportScene.TabIndex = 6;
            this.grpExportScene.TabStop = false;
            this.grpExportScene.Text = "Update Export Scene";
            // 
            // chkUpdateScene
            // 
            this.chkUpdateScene.AutoSize = true;
            this.chkUpdateScene.Location = new System.Drawing.Point(12, 64);
            this.chkUpdateScene.Name = "chkUpdateScene";
            this.chkUpdateScene.Size = new System.Drawing.Size(189, 17);
            this.chkUpdateScene.TabIndex = 1;
            this.chkUpdateScene.Text = "Always update Scenario 3D scene";
            this.chkUpdateScene.UseVisualStyleBackColor = true;
            this.chkUpdateScene.CheckedChanged += new System.EventHandler(this.chkUpdateScene_CheckedChanged);
            // 
            // lblExportScene
            // 
            this.lblExportScene.Location = new System.Drawing.Point(9, 19);
            this.lblExportScene.Name = "lblExportScene";
            this.lblExportScene.Size = new System.Drawing.Size(444, 48);
            this.lblExportScene.TabIndex = 0;
            this.lblExportScene.Text = "If you would like to update your Scenario 3D scene after any relevant dynamic upd" +
                "ate to your Scenario 360 analysis.  Check below.";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkCopyFiles);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(4, 116);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(456, 100);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Scene Resources";
            // 
            // chkCopyFiles
            // 
            this.chkCopyFiles.AutoSize = true;
            this.chkCopyFiles.Location = new System.Drawing.Point(12, 68);
            this.chkCopyFiles.Name = "chkCopyFiles";
            this.chkCopyFiles.Size = new System.Drawing.Size(151, 17);
            this.chkCopyFiles.TabIndex = 1;
            this.chkCopyFiles.Text = "Copy resources into scene";
            this.chkCopyFiles.UseVisualStyleBackColor = true;
            this.chkCopyFiles.CheckedChanged += new System.EventHandler(this.chkCopyFiles_CheckedChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 20);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(444, 52);
            this.label3.TabIndex = 0;
            this.label3.Text = resources.GetString("label3.Text");
            // 
            // grpLayerData
            // 
            this.grpLayerData.Controls.Add(this.chkCopyData);
            this.grpLayerData.Controls.Add(this.label2);
            this.grpLayerData.Location = new System.Drawing.Point(4, 8);
            this.grpLayerData.Name = "grpLayerData";
            this.grpLayerData.Size = new System.Drawing.Size(456, 100);
            this.grpLayerData.TabIndex = 4;
            this.grpLayerData.TabStop = false;
            this.grpLayerData.Text = "Layer Data";
            // 
            // chkCopyData
            // 
            this.chkCopyData.AutoSize = true;
            this.chkCopyData.Location = new System.Drawing.Point(12, 64);
            this.chkCopyData.Name = "chkCopyData";
            this.chkCopyData.Size = new System.Drawing.Size(144, 17);
            this.chkCopyData.TabIndex = 1;
            this.chkCopyData.Text = "Copy data into the scene";
            this.chkCopyData.UseVisualStyleBackColor = true;
            this.chkCopyData.CheckedChanged += new System.EventHandler(this.chkCopyData_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(444, 48);
            this.label2.TabIndex = 0;
            this.label2.Text = "Scenario 3D can copy your data into the exported scene so that anyone viewing the" +
                " scene can also view the data.  Otherwise, the data will only be available when" +
                " viewing the scene on this computer.";
            // 
            // btnHelp
            // 
            this.btnHelp.BackColor = System.Drawing.SystemColors.Control;
            this.btnHelp.Image = ((System.Drawing.Image)(resources.GetObject("btnHelp.Image")));
            this.btnHelp.Location = new System.Drawing.Point(8, 372);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(28, 28);
            this.btnHelp.TabIndex = 6;
            this.btnHelp.UseVisualStyleBackColor = false;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // ExportSettingsWindow
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(477, 405);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.Tabs);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportSettingsWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "3D Scene Settings";
            this.grpTerrainLayer.ResumeLayout(false);
            this.Tabs.ResumeLayout(false);
            this.tabGeneral.ResumeLayout(false);
            this.grpBackground.ResumeLayout(false);
            this.grpBackground.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctSkyBack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctSkyRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctSkyFront)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctSkyLeft)).EndInit();
            this.grpScenePath.ResumeLayout(false);
            this.grpScenePath.PerformLayout();
            this.grpSceneInfo.ResumeLayout(false);
            this.grpSceneInfo.PerformLayout();
            this.tabMaps.ResumeLayout(false);
            this.grpMaps.ResumeLayout(false);
            this.grpMap.ResumeLayout(false);
            this.grpLayers.ResumeLayout(false);
            this.tabFiles.ResumeLayout(false);
            this.grpExportScene.ResumeLayout(false);
            this.grpExportScene.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.grpLayerData.ResumeLayout(false);
            this.grpLayerData.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Topic path relative to the help server's content, passed as-is to
        /// HelpServer.DisplayTopic.
        /// </summary>
        private string _HelpTopic = @"Scenario_3D_Exporter\3D_Scene_Settings\3D_Scene_Settings.htm";

        public ExportSettingsWindow(ZalroFenExtension ext, ExportScene scene)
        {
            _ext = ext;
            _scene = scene;
            // Makes layer IDs unique before any settings are cloned, because ConformLayerSettings
            // copies IDs between layers.
            _scene.EnsureUniqueLayerIDs();
            // Keyed by layer: a missing key means the layer is untouched, a null value means its
            // settings are deleted on Apply, and any other value replaces the scene's settings on
            // Apply.
            _editedLayerSettings = new Dictionary<ILayer, ExportLayer>();
            _isAnalysis = ext.IsAnalysis;

            if (_isAnalysis) Log.WriteLine("ExportSettingsWindow found an analysis.");
            else Log.WriteLine("ExportSettingsWindow did not find an analysis.");
            InitializeComponent();
            // Image indices used for layer items: 0 means the layer has settings but is not
            // exported, 1 means it is exported, and -1 (no image) means it has no settings.
            Images.Images.Add(ZalroFen.MxExtension.Properties.Resources.Cube_16);
            Images.Images.Add(ZalroFen.MxExtension.Properties.Resources.CheckedCube_16);
        }

        #region properties

        /// <summary>
        /// Returns null both when nothing is selected and when the "(no terrain)" string at index 0
        /// is selected. Real layers are wrapped in ComboItem.
        /// </summary>
        private ILayer TerrainLayer
        {
            get
            {
                if (cboTerrainLayer.SelectedItem == null)
                {
                    return null;
                }
                else
                {
                    if (cboTerrainLayer.SelectedItem is string)
                    {
                        return null;
                    }
                    else
                    {
                        return (ILayer)((ComboItem)cboTerrainLayer.SelectedItem).Value;
                    }
                }
            }
        }

        #endregion

        #region members

        /// <summary>
        /// Static fields, so the chosen tab and map name carry over to the next instance of the
        /// dialog within the same process.
        /// </summary>
        private static int _lastTabIndex = 0;
        private static string _lastSelectedMap = "";
        private ExportScene _scene;
        /// <summary>
        /// The ExportMap whose settings are shown. It is always one of the lstMaps item tags, so
        /// edits made through it land in that clone. In analysis mode it is the first map's tag.
        /// </summary>
        private ExportMap _selectedMap;

        private Dictionary<ILayer, ExportLayer> _editedLayerSettings;

        /// <summary>
        /// Set while the code fills controls, so change handlers skip marking the dialog as
        /// changed.
        /// </summary>
        private bool _ignoreControls;

        private bool _isAnalysis;

        ZalroFenExtension _ext;

        #endregion

        #region internal methods

        private void ShowScene()
        {
            // Setting Text and Checked raises TextChanged and CheckedChanged. The flag keeps those
            // handlers from marking the dialog as changed while it is being filled.
            _ignoreControls = true;
            txtExportPath.Text = _scene.ExportFileName;
            txtSkybox.Text = _scene.Skybox;
            chkCopyData.Checked = _scene.CopyData;
            chkCopyFiles.Checked = _scene.CopyResources;
            chkUpdateScene.Checked = _scene.UpdateScene;
            _ignoreControls = false;
            txtAuthor.Text = _scene.Author;
            txtDescription.Text = _scene.Description;

            // Default path when none is stored in analysis mode. For example, AnalysisPath
            // "C:\Work\Site\" gives "C:\Work\Site\3D\Site.scene". The trailing slash is stripped
            // first, because Path.GetFileName returns "" for a path that ends with a separator.
            // The flag is already cleared, so this assignment raises TextChanged and enables
            // Apply.
            if (txtExportPath.Text.Trim() == "" && _ext.IsAnalysis)
            {
                string folder = Util.RemoveTrailingSlash(_ext.AnalysisPath);
                txtExportPath.Text = Path.Combine(folder, "3D\\" + Path.GetFileName(folder) + ".scene");
            }

            ListMaps();
            // A pre-selection comes from ListMaps matching _lastSelectedMap; that selection
            // happened under the flag, so it is shown here directly. In analysis mode the first
            // map is shown whatever is selected.
            if (lstMaps.SelectedItems.Count > 0)
            {
                if (_isAnalysis)
                {
                    ShowMapSettings((ExportMap)lstMaps.Items[0].Tag);
                }
                else
                {
                    ShowMapSettings((ExportMap)lstMaps.SelectedItems[0].Tag);
                }
            }
            else if (lstMaps.Items.Count > 0)
            {
                // Selecting raises SelectedIndexChanged with the flag clear, and that handler
                // calls ShowMapSettings.
                lstMaps.Items[0].Selected = true;
            }

            ShowSkybox();

            if (_ext.IsAnalysis)
            {
                grpMap.Text = "Layers";
            }
        }

        private void Apply()
        {
            _scene.ExportFileName = txtExportPath.Text;
            _scene.Author = txtAuthor.Text;
            _scene.Description = txtDescription.Text;
            _scene.Skybox = txtSkybox.Text;
            _scene.CopyData = chkCopyData.Checked;
            _scene.CopyResources = chkCopyFiles.Checked;
            _scene.UpdateScene = chkUpdateScene.Checked;
            // Applies pending layer edits in one pass. Null entries remove the layer's extension;
            // the others are stored as the scene's settings for that layer.
            foreach (ILayer layer in _editedLayerSettings.Keys)
            {
                ExportLayer settings = _editedLayerSettings[layer];
                if (settings == null)
                {
                    Export3DLayerExt.RemoveLayerExtension(layer);
                }
                else
                {
                    _scene.SetExportLayer(layer, settings);
                }
            }
            // Only analysis mode copies the shown map's terrain and layer settings to the other
            // scenarios.
            if (_isAnalysis)
            {
                ConformLayerSettings();
            }
            // The map list is rebuilt from the item tags only after ConformLayerSettings, because
            // that method writes into those tag objects. The scene gets copies, so later edits of
            // the tags wait for the next Apply.
            _scene.Maps.Clear();
            foreach (ListViewItem item in lstMaps.Items)
            {
                _scene.Maps.Add(((ExportMap)item.Tag).Clone());
            }
            // Marks the ArcMap document as modified, so the settings stored with it are saved with
            // the document.
            ArcUtil.SetDocumentDirty((IDocument)_scene.MxDocument);
        }

        private bool ValidateSettings()
        {
            // Checks the export path, then whether its folder exists, then the height field. The
            // first failure shows a message and stops.
            if (txtExportPath.Text == "")
            {
                MessageBox.Show(this, "Please provide a path for the exported scene.", "Save Settings");
                return false;
            }
            else if (!Directory.Exists(Path.GetDirectoryName(txtExportPath.Text)))
            {
                MessageBox.Show(this, "Please provide a valid path for the exported scene, or " +
                                "\r\n you can browse for an existing directory. \r\n " +
                                "\r\nThis directory does not exist: \r\n" + Path.GetDirectoryName(txtExportPath.Text), "Save Settings");
                return false;
            }
            else if (cboHeightField.Enabled && cboHeightField.SelectedIndex < 0)
            {
                MessageBox.Show(this, "Please select a height field.", "Save Settings");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the layer settings window modally, seeded with any pending settings for the layer.
        /// Whatever non-null settings the window holds after it closes become the pending entry,
        /// and the layer's icon shows their Export flag.
        /// </summary>
        private void EditLayerProperties(ILayer layer)
        {
            LayerSettingsWindow window = new LayerSettingsWindow(((IDocument)_scene.MxDocument).Parent);
            window.Layer = layer;
            if (_editedLayerSettings.ContainsKey(layer) && _editedLayerSettings[layer] != null)
            {
                window.LayerSettings = _editedLayerSettings[layer];
            }
            window.ShowDialog(this);
            if (window.LayerSettings != null)
            {
                _editedLayerSettings[layer] = window.LayerSettings;
                ListViewItem item = GetLayerListItem(layer);
                if (item != null)
                {
                    item.ImageIndex = (window.LayerSettings.Export ? 1 : 0);
                    lstLayers.Refresh();
                }
                ValueChanged();
            }
        }

        /// <summary>
        /// Records a pending deletion as a null entry; Apply turns it into RemoveLayerExtension.
        /// The icon is cleared at once, but the scene keeps the settings until Apply.
        /// </summary>
        private void DeleteLayerProperties(ILayer layer)
        {
            _editedLayerSettings[layer] = null;
            ListViewItem item = GetLayerListItem(layer);
            if (item != null)
            {
                _ignoreControls = true;
                try
                {
                    item.Checked = false;
                    item.ImageIndex = -1;
                    lstLayers.Refresh();
                }
                finally
                {
                    _ignoreControls = false;
                }
            }
            ValueChanged();
        }

        /// <summary>
        /// Returns the layer's pending settings if there is an entry, even a null one, which keeps
        /// a deleted layer deleted. Otherwise it fetches the scene's settings (creating them when
        /// addIfMissing is true), clones them, and caches the clone, so later edits change only the
        /// clone. When the scene returns null, nothing is cached and the next call asks the scene
        /// again.
        /// </summary>
        private ExportLayer GetLayerSettings(ILayer layer, bool addIfMissing)
        {
            ExportLayer settings;
            if (_editedLayerSettings.ContainsKey(layer))
            {
                settings = _editedLayerSettings[layer];
            }
            else
            {
                settings = _scene.GetExportLayer(layer, addIfMissing);
                if (settings != null)
                {
                    settings = settings.Clone();
                    _editedLayerSettings[layer] = settings;
                }
            }
            return settings;
        }

        /// <summary>
        /// Uses _selectedMap as the source. With no terrain, every map's terrain is cleared.
        /// Otherwise each map gets the matching layer in its own scenario plus the same clip flag
        /// and height field.
        /// </summary>
        private void ConformLayerSettings()
        {
            foreach (ListViewItem item in lstMaps.Items)
            {
                ExportMap map = (ExportMap)item.Tag;
                if (_selectedMap.TerrainLayer == null)
                {
                    map.TerrainLayer = null;
                }
                else
                {
                    map.TerrainLayer = ArcUtil.GetLayerInScenario(_selectedMap.TerrainLayer, map.Map);
                    map.ClipToTerrain = _selectedMap.ClipToTerrain;
                    map.TerrainHeightField = _selectedMap.TerrainHeightField;
                }
            }
            // Copies each listed layer's settings to the same layer in every other scenario. A
            // null source clears those settings; otherwise a clone is used.
            foreach (ListViewItem item in lstLayers.Items)
            {
                ILayer sourceLayer = (ILayer)item.Tag;
                ExportLayer sourceSettings = GetLayerSettings(sourceLayer, false);
                foreach (ILayer layer in ArcUtil.GetOtherScenarioLayers(sourceLayer, _scene.MxDocument))
                {
                    if (sourceSettings == null)
                    {
                        _scene.SetExportLayer(layer, null);
                    }
                    else
                    {
                        ExportLayer settings = sourceSettings.Clone();
                        // Each copy keeps the target layer's own ID, or 0 when the target has no
                        // settings, so layers across scenarios do not share the source's ID. The
                        // GetLayerSettings call also caches the target's settings in
                        // _editedLayerSettings.
                        settings.Layer = null;
                        ExportLayer otherSettings = GetLayerSettings(layer, false);
                        if (otherSettings == null)
                        {
                            settings.ID = 0;
                        }
                        else
                        {
                            settings.ID = otherSettings.ID;
                        }
                        _scene.SetExportLayer(layer, settings);
                    }
                }
            }
        }
        /// <summary>
        /// Loads four faces of the named background from the library, for example "Sunset" gives
        /// "Backgrounds\Sunset\Sunset_lf.jpg". Each face is rotated to fit the preview strip. The
        /// front box shows the _up face and the back box shows the _dn face.
        /// </summary>
        private void ShowSkybox()
        {
            string skybox = txtSkybox.Text;
            if (!string.IsNullOrEmpty(skybox))
            {
                try
                {
                    Image img = Image.FromFile(Library.GetFullPath(string.Format("Backgrounds\\{0}\\{0}_lf.jpg", skybox)));
                    img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    pctSkyLeft.Image = img;
                    pctSkyFront.Load(Library.GetFullPath(string.Format("Backgrounds\\{0}\\{0}_up.jpg", skybox)));
                    img = Image.FromFile(Library.GetFullPath(string.Format("Backgrounds\\{0}\\{0}_rt.jpg", skybox)));
                    img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    pctSkyRight.Image = img;
                    img = Image.FromFile(Library.GetFullPath(string.Format("Backgrounds\\{0}\\{0}_dn.jpg", skybox)));
                    img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    pctSkyBack.Image = img;
                }
                catch
                {
                }
            }
            else
            {
                pctSkyBack.Image = null;
                pctSkyFront.Image = null;
                pctSkyLeft.Image = null;
                pctSkyRight.Image = null;
            }
        }

        private void ShowMapSettings(ExportMap map)
        {
            // Must be set before the list methods run, because ListTerrainLayers and
            // ListHeightFields read _selectedMap.
            _selectedMap = map;
            _ignoreControls = true;
            try
            {
                if (!_isAnalysis)
                {
                    grpMap.Text = map.Name;
                }
                chkClipToTerrain.Checked = map.ClipToTerrain;
                ListTerrainLayers(map);
                ListLayers(map);
                // If the stored terrain layer is not among the listed items, the code tries
                // matching by name through Text. Failing that, index 0 ("(no terrain)") is chosen.
                // That assignment still runs the part of the terrain handler outside the flag
                // check, which enables the clip box and height list.
                ComboItem.SelectValue(cboTerrainLayer, map.TerrainLayer);
                if (cboTerrainLayer.SelectedIndex < 0 && map.TerrainLayer != null)
                {
                    cboTerrainLayer.Text = map.TerrainLayer.Name;
                }
                if (cboTerrainLayer.SelectedIndex < 0 && map.TerrainLayer != null)
                {
                    cboTerrainLayer.Text = map.TerrainLayer.Name;
                }
                if (cboTerrainLayer.SelectedIndex < 0)
                {
                    cboTerrainLayer.SelectedIndex = 0;
                }
                ListHeightFields();
            }
            finally
            {
                _ignoreControls = false;
            }
        }

        /// <summary>
        /// Rebuilds the layer list for a map. The list sorts by name, and each icon reflects the
        /// pending or stored settings.
        /// </summary>
        private void ListLayers(ExportMap map)
        {
            lstLayers.Items.Clear();
            foreach (ILayer layer in ArcUtil.GetExportableLayers(map.Map))
            {
                ExportLayer settings = GetLayerSettings(layer, false);
                ListViewItem item = lstLayers.Items.Add(layer.Name);
                item.Tag = layer;
                if (settings != null)
                {
                    if (settings.Export)
                    {
                        item.ImageIndex = 1;
                    }
                    else
                    {
                        item.ImageIndex = 0;
                    }
                }
                else
                {
                    item.ImageIndex = -1;
                }
            }
        }

        /// <summary>
        /// Index 0 is always "(no terrain)". The other candidates are TIN layers, raster layers,
        /// and feature layers with polyline, point or multipoint shapes; polygon layers and layers
        /// without a feature class are excluded.
        /// </summary>
        private void ListTerrainLayers(ExportMap map)
        {
            cboTerrainLayer.Items.Clear();
            cboTerrainLayer.Items.Add("(no terrain)");
            if (_selectedMap != null)
            {
                foreach (ILayer layer in ArcUtil.GetDataLayers(map.Map))
                {
                    if (layer is ITinLayer || (layer is IFeatureLayer && ((IFeatureLayer)layer).FeatureClass != null &&
                        (((IFeatureLayer)layer).FeatureClass.ShapeType == esriGeometryType.esriGeometryPolyline ||
                            ((IFeatureLayer)layer).FeatureClass.ShapeType == esriGeometryType.esriGeometryPoint ||
                            ((IFeatureLayer)layer).FeatureClass.ShapeType == esriGeometryType.esriGeometryMultipoint)) ||
                        layer is IRasterLayer)
                    {
                        cboTerrainLayer.Items.Add(new ComboItem(layer, layer.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Lists the numeric fields (single, integer, small integer, double) of the selected
        /// terrain layer, stored by name and shown by alias. It then selects the map's stored field
        /// and enables the list only if something was added.
        /// </summary>
        private void ListHeightFields()
        {
            cboHeightField.Items.Clear();
            ILayer layer = TerrainLayer;
            if (layer != null)
            {
                foreach (FieldInfo info in ArcUtil.GetFields(layer))
                {
                    if (info.Field.Type == esriFieldType.esriFieldTypeSingle ||
                        info.Field.Type == esriFieldType.esriFieldTypeInteger ||
                        info.Field.Type == esriFieldType.esriFieldTypeSmallInteger ||
                        info.Field.Type == esriFieldType.esriFieldTypeDouble)
                    {
                        cboHeightField.Items.Add(new ComboItem(info.Field.Name, info.Info.Alias));
                    }
                }
            }
            ComboItem.SelectValue(cboHeightField, _selectedMap.TerrainHeightField);
            cboHeightField.Enabled = cboHeightField.Items.Count > 0;
        }

        /// <summary>
        /// Lists every map in the document. Maps that are new to the scene get export settings
        /// added, and each item holds a clone, so checkbox and terrain edits stay pending until
        /// Apply.
        /// </summary>
        private void ListMaps()
        {
            _ignoreControls = true;
            try
            {
                lstMaps.Items.Clear();
                IMaps maps = _scene.MxDocument.Maps;
                for (int i = 0; i < maps.Count; i++)
                {
                    IMap map = maps.get_Item(i);
                    ExportMap settings = _scene.Maps.GetExportMap(map);
                    if (settings == null)
                    {
                        settings = _scene.Maps.AddExportMap(map);
                    }
                    ListViewItem item = lstMaps.Items.Add(map.Name);
                    item.Checked = settings.Export;
                    item.Tag = settings.Clone();
                    // Restores the previous selection by name. This happens under the flag, so the
                    // selection handler does nothing and ShowScene displays the map.
                    if (map.Name == _lastSelectedMap)
                    {
                        item.Selected = true;
                    }
                }
            }
            finally
            {
                _ignoreControls = false;
            }
        }
        /// <summary>
        /// Marks unsaved changes: Apply becomes available and Close becomes Cancel. btnApply_Click
        /// reverses both.
        /// </summary>
        private void ValueChanged()
        {
            btnApply.Enabled = true;
            btnCancel.Text = "Cancel";
        }
        /// <summary>
        /// Finds an item by reference equality between its Tag and the layer. It returns null when
        /// the layer is not listed, for example after switching maps.
        /// </summary>
        private ListViewItem GetLayerListItem(ILayer layer)
        {
            foreach (ListViewItem item in lstLayers.Items)
            {
                if (item.Tag == layer)
                {
                    return item;
                }
            }
            return null;
        }

        #endregion


        #region eventhandlers

        /// <summary>
        /// Creates each tab's controls and shows each page once, so all pages exist before
        /// ShowScene fills them. The last used tab is restored afterwards.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            tabGeneral.CreateControl();
            tabMaps.CreateControl();
            tabFiles.CreateControl();
            Tabs.SelectedTab = tabMaps;
            Tabs.SelectedTab = tabFiles;
            Tabs.SelectedTab = tabGeneral;
            ShowScene();
            Tabs.SelectedIndex = _lastTabIndex;
            base.OnLoad(e);
        }

        /// <summary>
        /// Stores the tab for the next dialog, whether it closes by OK or Cancel.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            _lastTabIndex = Tabs.SelectedIndex;
            base.OnClosing(e);
        }

        /// <summary>
        /// Remembers the map name for the next dialog. In analysis mode the panel changes only when
        /// the first map is selected and is not already shown; other selections leave the first
        /// map's settings in view.
        /// </summary>
        private void lstMaps_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_ignoreControls && lstMaps.SelectedItems.Count == 1)
            {
                ListViewItem item = lstMaps.SelectedItems[0];
                _lastSelectedMap = item.Text;
                if (!_isAnalysis || (lstMaps.Items[0].Selected && lstMaps.Items[0].Tag != _selectedMap))
                {
                    ExportMap selected = (ExportMap)item.Tag;
                    ShowMapSettings(selected);
                }
            }
        }

        private void btnLayerProperties_Click(object sender, EventArgs e)
        {
            if (lstLayers.SelectedItems.Count == 1)
            {
                EditLayerProperties((ILayer)lstLayers.SelectedItems[0].Tag);
            }
        }

        private void lstLayers_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lstLayers.SelectedItems.Count == 1)
            {
                EditLayerProperties((ILayer)lstLayers.SelectedItems[0].Tag);
            }
        }

        /// <summary>
        /// Only valid settings are applied. Setting DialogResult closes the modal dialog with OK.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (ValidateSettings())
            {
                Apply();
                DialogResult = DialogResult.OK;
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            if (ValidateSettings())
            {
                Apply();
                btnApply.Enabled = false;
                btnCancel.Text = "Close";
            }
        }

        /// <summary>
        /// Under the flag, only the enable states below are updated. User changes store the layer
        /// on the shown map, or on every map in analysis mode; ConformLayerSettings later maps that
        /// layer into each scenario on Apply.
        /// </summary>
        private void cboTerrainLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_ignoreControls)
            {
                if (cboTerrainLayer.SelectedItem is ComboItem)
                {
                    _selectedMap.TerrainLayer = (ILayer)ComboItem.GetSelectedValue(cboTerrainLayer);
                }
                else
                {
                    _selectedMap.TerrainLayer = null;
                }
                if (_isAnalysis)
                {
                    foreach (ListViewItem item in lstMaps.Items)
                    {
                        ((ExportMap)item.Tag).TerrainLayer = _selectedMap.TerrainLayer;
                    }
                }
                ValueChanged();
            }
            chkClipToTerrain.Enabled = (_selectedMap.TerrainLayer != null);
            // Height fields apply only to feature layers, so TIN, raster and no terrain leave the
            // list empty and disabled, which also skips that check in ValidateSettings.
            if (_selectedMap.TerrainLayer == null || !(_selectedMap.TerrainLayer is IFeatureLayer))
            {
                cboHeightField.Items.Clear();
                cboHeightField.Enabled = false;
            }
            else
            {
                cboHeightField.Enabled = true;
                ListHeightFields();
            }
        }

        /// <summary>
        /// Updates the Export flag on the item's cloned map settings; the scene sees it on Apply.
        /// </summary>
        private void lstMaps_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (!_ignoreControls)
            {
                ExportMap selected = (ExportMap)e.Item.Tag;
                selected.Export = e.Item.Checked;
                ValueChanged();
            }
        }

        private void lstLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnLayerProperties.Enabled = lstLayers.SelectedItems.Count == 1;
            btnDeleteLayerSettings.Enabled = lstLayers.SelectedItems.Count == 1;
        }

        /// <summary>
        /// After confirmation, the delete acts only when exactly one layer is selected, matching
        /// the button's enable rule.
        /// </summary>
        private void btnDeleteLayerSettings_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "Are you sure you want to delete " +
                "the 3D Scene settings for the selected layers?", "Delete Scene Settings",
                MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                if (lstLayers.SelectedItems.Count == 1)
                {
                    DeleteLayerProperties((ILayer)lstLayers.SelectedItems[0].Tag);
                }
            }

        }

        /// <summary>
        /// A click on an item's icon toggles Export on its pending settings. Layers without
        /// settings have no icon (index -1), and GetLayerSettings returns null for them, so nothing
        /// happens.
        /// </summary>
        private void lstLayers_MouseDown(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo hit = lstLayers.HitTest(e.X, e.Y);
            if (hit.Item != null && hit.Location == ListViewHitTestLocations.Image)
            {
                ListViewItem item = hit.Item;
                ILayer layer = (ILayer)item.Tag;
                ExportLayer settings = GetLayerSettings(layer, false);

                if (settings != null)
                {
                    settings.Export = !settings.Export;
                    if (settings.Export)
                    {
                        item.ImageIndex = 1;
                    }
                    else
                    {
                        item.ImageIndex = 0;
                    }
                    lstLayers.Refresh();
                    ValueChanged();
                }
            }
        }
        /// <summary>
        /// The chosen file name replaces the export path text. Its folder existence is checked
        /// later in ValidateSettings.
        /// </summary>
        private void btnBrowseExportPath_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save As...";
            dlg.Filter = "Scene Files (*.scene)|*.scene|All Files (*.*)|*.*";
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                txtExportPath.Text = dlg.FileName;
                ValueChanged();
            }
        }
        
        private void btnBrowseSkybox_Click(object sender, EventArgs e)
        {
            List<LibraryItem> selectedItems = LibraryBrowserWindow.Show(this, "Select Skybox", LibraryBrowseType.Environments, LibraryBrowseOptions.Default | LibraryBrowseOptions.EnvironmentsOnly | LibraryBrowseOptions.AllowBrowse);
            // Only a single selected item is accepted. Its name is the folder and file prefix that
            // ShowSkybox uses.
            if (selectedItems.Count == 1)
            {
                txtSkybox.Text = selectedItems[0].Name;
                ShowSkybox();
                ValueChanged();
            }
        }

        private void cboHeightField_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The null check covers selections made before any map has been shown.
            if (!_ignoreControls && _selectedMap != null)
            {
                _selectedMap.TerrainHeightField = (string)ComboItem.GetSelectedValue(cboHeightField);
                if (_isAnalysis)
                {
                    foreach (ListViewItem item in lstMaps.Items)
                    {
                        ((ExportMap)item.Tag).TerrainHeightField = _selectedMap.TerrainHeightField;
                    }
                }
                ValueChanged();
            }
        }

        private void chkCopyData_CheckedChanged(object sender, EventArgs e)
        {
            if (!_ignoreControls)
            {
                ValueChanged();
            }
        }

        private void chkCopyFiles_CheckedChanged(object sender, EventArgs e)
        {
            if (!_ignoreControls)
            {
                ValueChanged();
            }
        }

        private void chkUpdateScene_CheckedChanged(object sender, EventArgs e)
        {
            if (!_ignoreControls)
            {
                ValueChanged();
            }
        }

        /// <summary>
        /// In analysis mode every map's clone gets the flag, including _selectedMap, which is one
        /// of them. Otherwise only the shown map changes.
        /// </summary>
        private void chkClipToTerrain_CheckedChanged(object sender, EventArgs e)
        {
            if (!_ignoreControls)
            {
                if (_isAnalysis)
                {
                    foreach (ListViewItem item in lstMaps.Items)
                    {
                        ((ExportMap)item.Tag).ClipToTerrain = chkClipToTerrain.Checked;
                    }
                }
                else
                {
                    _selectedMap.ClipToTerrain = chkClipToTerrain.Checked;
                }
                ValueChanged();
            }
        }

        #endregion

        private void btnHelp_Click(object sender, EventArgs e)
        {
            ZalroFen.HelpServer.HelpServer.DisplayTopic(_HelpTopic);
        }

        private void txtExportPath_TextChanged(object sender, EventArgs e)
        {
            if (!_ignoreControls)
            {
                ValueChanged();
            }
        }

    }
}
