/*
 * Shows a modal dialog for editing how one ArcGIS layer is exported to 3D, and hands the result
 * back through LayerSettings. OnLoad fills the field combos and the template list, then works on a
 * clone of either the ExportLayer supplied by the caller or one fetched or created through the
 * extension's scene. ShowLayer loads that working copy into the controls while _ignoreControls is
 * set. The change handlers then write edits either into the layer-level object in _layerSettings
 * or into _settings, the ExportSettings currently shown (the single set, one value-based entry or
 * one random choice). Apply copies the top width onto the sides, then snapshots the working copy
 * into _finalSettings. OnClosed removes a scene entry that OnLoad created if Apply never ran.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using ZalroFen.Shared;

using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesRaster;
using ZalroFen.HelpServer;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Holds two levels of editing state: _layerSettings for layer-wide choices such as the export
    /// method and image options, and _settings for the one ExportSettings object the right-hand
    /// panels show. Every handler writes into one of these two objects. Handlers return early while
    /// the form is pushing values into its own controls. Each edit enables the Apply button through
    /// ValueChanged.
    /// </summary>
    public class LayerSettingsWindow : Form
    {
        /// <summary>
        /// Set while the form writes values into its own controls (ShowLayer, UpdateImageSize, the
        /// model-attribute handler, and the listing in OnLoad), so that change handlers don't store
        /// those values back or enable Apply. IgnoreLayerControls and IgnoreSettingControls combine
        /// this flag with null checks.
        /// </summary>
        bool _ignoreControls = false;
        /// <summary>
        /// True only when OnLoad had to create the scene's export entry for this layer. Apply
        /// clears it; if it is still true at close, OnClosed removes that entry again.
        /// </summary>
        bool _newLayerSettings = false;
        private ILayer _layer = null;
        private IApplication _app = null;
        /// <summary>
        /// Working copy of the layer's settings. Before OnLoad it holds the object passed to the
        /// LayerSettings setter. OnLoad replaces it with a clone, so edits never reach the caller's
        /// object directly. Customize replaces it with a clone of a template.
        /// </summary>
        private ExportLayer _layerSettings = null;
        /// <summary>
        /// Stays null until Apply runs. The LayerSettings getter returns it, so a caller sees null
        /// when the user closed the dialog without applying.
        /// </summary>
        private ExportLayer _finalSettings = null;
        /// <summary>
        /// The ExportSettings object the top, side and model controls currently edit. Only
        /// ShowSettings assigns it, and while it is null IgnoreSettingControls stops every
        /// per-settings handler from writing.
        /// </summary>
        private ExportSettings _settings = null;
        /// <summary>
        /// The four material and offset fields start as empty placeholders. ShowFeatureSettings
        /// then points them at the shown settings' top and side objects, and the texture browse and
        /// detail handlers modify the materials through these fields.
        /// </summary>
        private ExportMaterial _topMaterial = null;
        private ExportOffset _topOffset = null;
        private ExportMaterial _sideMaterial = null;
        private ExportOffset _sideOffset = null;
        /// <summary>
        /// Relative help page handed to HelpServer.DisplayTopic by the help button.
        /// </summary>
        private string _HelpTopic = "Scenario_3D_Exporter\\3D_Layer_Settings\\3D_Settings.htm";
        private IContainer components;
        private TabControl tabFeatures;
        private TabPage tabTop;
        private TabPage tabSides;
        private GroupBox grpTopTextureChoice;
        private RadioButton rdoTopColor;
        private ColorComboBox cboTopColor;
        private Button btnTopBrowseTexLib;
        private RadioButton rdoTopTex;
        private GroupBox grpTopTexPreview;
        private PictureBox pctTopTexPreview;
        private Button btnTopTexDetails;
        private ToolTip ToolTips;
        private GroupBox grpTopType;
        private RadioButton rdoTopNone;
        private RadioButton rdoTopConform;
        private RadioButton rdoTopFlat;
        private GroupBox grpTopExtrude;
        private ComboBox cboTopHeightField;
        private RadioButton rdoTopHeightField;
        private NumericUpDown udTopHeight;
        private RadioButton rdoTopHeightManual;
        private Button btnOK;
        private Button btnCancel;
        private GroupBox grpSideExtrude;
        private ComboBox cboSideHeightField;
        private RadioButton rdoSideHeightField;
        private NumericUpDown udSideHeight;
        private RadioButton rdoSideHeightManual;
        private GroupBox grpSideTexPreview;
        private Button btnSideTexDetails;
        private PictureBox pctSideTexPreview;
        private GroupBox grpSideTextureChoice;
        private Button btnSideBrowseTexLib;
        private RadioButton rdoSideTex;
        private RadioButton rdoSideColor;
        private ColorComboBox cboSideColor;
        private GroupBox grpSideType;
        private RadioButton rdoSideNone;
        private RadioButton rdoSideConform;
        private RadioButton rdoSideFlat;
        private GroupBox grpTopWidth;
        private ComboBox cboTopWidthField;
        private RadioButton rdoTopWidthField;
        private NumericUpDown udTopWidth;
        private RadioButton rdoTopWidthManual;
        private Panel pnlModels;
        private GroupBox grpChooseModel;
        private NumericUpDown udModelScale;
        private TextBox txtModelFileName;
        private GroupBox grpModelPreview;
        private GroupBox grpModelScale;
        private RadioButton rdoModelScaleField;
        private RadioButton rdoModelScaleManual;
        private ComboBox cboModelScaleField;
        private Button btnBrowseModelFile;
        private GroupBox grpModelOrient;
        private ComboBox cboModelOrientField;
        private RadioButton rdoModelOrientField;
        private RadioButton rdoModelOrientManual;
        private NumericUpDown udModelOrient;
        private GroupBox grpModelOffset;
        private ComboBox cboModelOffsetField;
        private RadioButton rdoModelOffsetField;
        private RadioButton rdoModelOffsetManual;
        private NumericUpDown udModelOffset;
        private PictureBox pctModelPreview;
        private RadioButton rdoRasterCopySource;
        private RadioButton rdoRasterDirectRef;
        private RadioButton rdoRasterScreenshot;
        private GroupBox grpImageSize;
        private Label label7;
        private CheckBox chkLayerRatio;
        private NumericUpDown udImageHeight;
        private Label label8;
        private NumericUpDown udImageWidth;
        private RadioButton rdoImageSizeManual;
        private RadioButton rdoImageSizeRaster;
        private Panel pnlImageSizeManual;
        private GroupBox grpSideWidth;
        private ComboBox cboSideWidthField;
        private RadioButton rdoSideWidthField;
        private NumericUpDown udSideWidth;
        private RadioButton rdoSideWidthManual;
        private RadioButton rdoSideJoin;
        private OutlineRadioButton rdoSubSingle;
        private OutlineRadioButton rdoSubImage;
        private OutlineRadioButton rdoSubRandom;
        private OutlineRadioButton rdoSubValue;
        private ListView lstRandomChoices;
        private ColumnHeader colRandomChoiceName;
        private ListView lstFieldMapValues;
        private ColumnHeader colValue;
        private ComboBox cboFieldMapField;
        private Button btnApply;
        private Button btnNewRandomChoice;
        private Button btnDeleteRandomChoice;
        private CheckBox chkSharedModelSettings;
        private CheckBox chkSharedTopSettings;
        private CheckBox chkSharedSideSettings;
        private TextBox txtTopTextureFile;
        private TextBox txtSideTextureFile;
        private Button btnAddAllFieldMapItems;
        private Button btnDeleteFieldMapItem;
        private Button btnNewFieldMapItem;
        private Label lblLayerType;
        private GroupBox grpSideMaterial;
        private GroupBox grpSideShape;
        private GroupBox grpTopMaterial;
        private GroupBox grpTopShape;
        private GroupBox grpRandomChoices;
        private GroupBox grpFieldMap;
        private GroupBox grpSubMethod;
        private GroupBox grpModel;
        private GroupBox grpModelOptions;
        private GroupBox grpRaster;
        private OutlineRadioButton rdoSubModelAttribute;
        private GroupBox grpModelAttribute;
        private ComboBox cboModelAttribute;
        private Label label1;
        private ListView lstModelFieldValues;
        private ColumnHeader colModelFieldValue;
        private Label label2;
        private OutlineRadioButton rdoSubTemplate;
        private GroupBox grpTemplate;
        private ListView lstTemplates;
        private ColumnHeader colTemplateName;
        private ColumnHeader colTemplateDescription;
        private Button btnCustomizeTemplate;
        private Button btnSaveTemplate;
        private System.Windows.Forms.ImageList TemplateImageList;
        private Label label3;
        private CheckBox chkBoxCentroidPoly;
        internal Button btnHelp;
        private Button btnBrowseTemplate;

        //Initialization
        public LayerSettingsWindow(IApplication application)
        {
            // Must run first, because the following lines and every later method use the controls
            // it creates.
            InitializeComponent();
            btnSaveTemplate.Visible = true;
            _app = application;
            _finalSettings = null;
            _layerSettings = null;
            // Placeholders, so the preview and detail code has objects to work with before any
            // settings are shown.
            _topOffset = new ExportOffset();
            _sideOffset = new ExportOffset();
            _topMaterial = new ExportMaterial();
            _sideMaterial = new ExportMaterial();
        }

        //Properties
        public ILayer Layer //The layer that the user is choosing settings for
        {
            // Must be assigned before the form loads: OnLoad reads its Name, and every geometry
            // test (LayerType, RasterLayer and the others) reads this layer.
            get { return _layer; }
            set { _layer = value; }
        }
        /// <summary>
        /// The two directions use different fields. The setter supplies the starting settings,
        /// which OnLoad clones. The getter returns the snapshot from the last Apply, or null if
        /// Apply never ran.
        /// </summary>
        public ExportLayer LayerSettings //The layer settings for the user to choose from
        {
            get { return _finalSettings; }
            set { _layerSettings = value; }
        }

        //Methods
        private bool ValidateSettings()
        {
            // Runs before Apply from both the Apply and OK buttons. Only the model-attribute and
            // template methods have a requirement to check; every other method passes.
            if (rdoSubModelAttribute.Checked)
            {
                // SelectedIndex is -1 when the layer has no string fields, because ListFields
                // fills this combo with string fields only.
                if (cboModelAttribute.SelectedIndex < 0)
                {
                    MessageBox.Show(this, "Please select a model attribute.", "3D Layer Settings");
                    return false;
                }
            }
            else if (rdoSubTemplate.Checked)
            {
                // The template list does not allow multiple selection, so this is really a check
                // for no selection.
                if (lstTemplates.SelectedItems.Count != 1)
                {
                    MessageBox.Show(this, "Please select a template.", "3D Layer Settings");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Copies the top width choice onto the sides of every settings object returned by
        /// GetAllActiveSettings. It then stores a clone, so later edits in the still-open dialog
        /// don't change what the caller reads. Clearing _newLayerSettings keeps OnClosed from
        /// removing the scene entry.
        /// </summary>
        private void Apply()
        {
            foreach (ExportSettings settings in _layerSettings.GetAllActiveSettings()) {
                // Whatever was set through the side width controls is replaced here by the top's
                // width, width field and field flag.
                settings.Sides.UseWidthField = settings.Top.UseWidthField;
                settings.Sides.Width = settings.Top.Width;
                settings.Sides.WidthField = settings.Top.WidthField;
            }
            _finalSettings = _layerSettings.Clone();
            _newLayerSettings = false;
        }
        bool IgnoreLayerControls
        {
            // Guard used by handlers that write layer-level values. It also blocks them before
            // OnLoad has produced _layerSettings.
            get { return _ignoreControls || _layerSettings == null; }
        }
        bool IgnoreSettingControls
        {
            // Guard used by handlers that write into the shown settings. These also need
            // ShowSettings to have set _settings.
            get { return _ignoreControls || _settings == null; } 
        }
        esriGeometryType LayerType
        {
            get
            {
                // Only feature layers report a shape type. Every other layer returns
                // esriGeometryNull, which RasterLayer treats as a raster.
                IFeatureLayer fl = _layer as IFeatureLayer;
                if (fl != null)
                    return fl.FeatureClass.ShapeType;
                else return esriGeometryType.esriGeometryNull;
            }
        }
        bool LineLayer
        {
            get
            {
                esriGeometryType geoType = this.LayerType;
                // Used to decide whether the side width group can be enabled for the Flat and
                // Conform side types.
                return (geoType == esriGeometryType.esriGeometryPolyline ||
                    geoType == esriGeometryType.esriGeometryLine);
            }
        }
        bool PointLayer
        {
            get
            {
                esriGeometryType geoType = this.LayerType;
                // Multipoint counts as a point layer. For the Single method this chooses the model
                // panel instead of the top and side tabs.
                return (geoType == esriGeometryType.esriGeometryPoint ||
                    geoType == esriGeometryType.esriGeometryMultipoint);
            }
        }
        bool RasterLayer
        {
            get
            {
                esriGeometryType geoType = this.LayerType;
                // True for any layer that is not an IFeatureLayer, not only for raster layers.
                return (geoType == esriGeometryType.esriGeometryNull);
            }
        }
        private void ShowSelectedSettings()
        {
            // Dispatches on the checked method. For the list-based methods with no row selected,
            // the code selects the first row and returns; the list's SelectedIndexChanged handler
            // then shows that row. An empty list shows nothing, and the template method has no
            // branch.
            if (rdoSubSingle.Checked)
            {
                ShowSettings(_layerSettings, _layerSettings.Settings);
                return;
            }
            else if (rdoSubValue.Checked)
            {
                if (lstFieldMapValues.SelectedItems.Count == 1)
                {
                    ShowSettings(_layerSettings, (ExportSettings)lstFieldMapValues.SelectedItems[0].Tag);
                    return;
                }
                else if (lstFieldMapValues.Items.Count > 0)
                {
                    // Selecting the row raises lstFieldMapValues_SelectedIndexChanged, which calls
                    // ShowSettings for it.
                    lstFieldMapValues.Items[0].Selected = true;
                    return;
                }
            }
            else if (rdoSubRandom.Checked)
            {
                if (lstRandomChoices.SelectedItems.Count == 1)
                {
                    ShowSettings(_layerSettings, (ExportSettings)lstRandomChoices.SelectedItems[0].Tag);
                    return;
                }
                else if (lstRandomChoices.Items.Count > 0)
                {
                    lstRandomChoices.Items[0].Selected = true;
                    return;
                }
            }
            else if (rdoSubImage.Checked)
            {
                // The image method edits layer-level image options, not a per-value settings
                // object.
                ShowRasterSettings(_layerSettings.Settings);
                return;
            }
            else if (rdoSubModelAttribute.Checked)
            {
                // The model-attribute method only applies to point layers and to polygons that use
                // their centroid. Otherwise this falls back to Single: checking that radio raises
                // its handler, which stores ExportType.Single unless suppressed and re-enters this
                // method through the Single branch.
                if (this._layerSettings.UseCentroidOfPoly == false && this._layerSettings.ShapeType != esriGeometryType.esriGeometryPoint)
                {
                    rdoSubSingle.Checked = true;
                }
                ShowSettings(_layerSettings, _layerSettings.Settings);
            }
        }
        private void ShowLayer(ExportLayer layer)
        {
            // Every control change below raises its handler with the guard on. Visibility and
            // display still update, but nothing is written back or marked dirty. The finally block
            // resets the flag even if a step throws.
            _ignoreControls = true;
            try
            {
                if (RasterLayer)
                {
                    // Non-feature layers are forced to the image method before the radios are set,
                    // so rdoSubImage ends up checked.
                    layer.ExportType = ExportType.Image;
                    lblLayerType.Text = "Raster Layer";
                }
                else
                {
                    switch (layer.ShapeType)
                    {
                        case esriGeometryType.esriGeometryMultipoint:
                            lblLayerType.Text = "Multipoint Layer";
                            chkBoxCentroidPoly.Visible = false;
                            break;
                        case esriGeometryType.esriGeometryPoint:
                            rdoSubModelAttribute.Visible = true;
                            lblLayerType.Text = "Point Layer";
                            chkBoxCentroidPoly.Visible = false;
                            break;
                        case esriGeometryType.esriGeometryPolygon:
                            lblLayerType.Text = "Polygon Layer";
                            chkBoxCentroidPoly.Visible = true;
                            chkBoxCentroidPoly.Checked = layer.UseCentroidOfPoly;
                            // Polygons offer the model-attribute method only when they are placed
                            // by centroid.
                            if (layer.UseCentroidOfPoly)
                            {
                                rdoSubModelAttribute.Visible = true;
                            }
                            else
                            {
                                rdoSubModelAttribute.Visible = false;
                            }
                            break;
                        case esriGeometryType.esriGeometryPolyline:
                            lblLayerType.Text = "Polyline Layer";
                            chkBoxCentroidPoly.Visible = false;
                            break;
                    }
                }
                // The lists are filled before the method radios are set, so the
                // ShowSelectedSettings calls made by the radio handlers find rows to select.
                ShowRandomSettings(layer);
                ShowFieldMapSettings(layer);
                ComboItem.SelectValue(cboModelAttribute, layer.ModelField);
                chkSharedModelSettings.Checked = layer.SharedModelSettings;
                chkSharedTopSettings.Checked = layer.SharedTopSettings;
                chkSharedSideSettings.Checked = layer.SharedSideSettings;
                // Exactly one radio matches the stored ExportType. Each assignment raises that
                // radio's handler, which updates panel visibility and the displayed settings.
                rdoSubSingle.Checked = (layer.ExportType == ExportType.Single);
                rdoSubValue.Checked = (layer.ExportType == ExportType.FieldMap);
                rdoSubRandom.Checked = (layer.ExportType == ExportType.Random);
                rdoSubImage.Checked = (layer.ExportType == ExportType.Image);
                rdoSubModelAttribute.Checked = (layer.ExportType == ExportType.ModelAttribute);
                rdoSubTemplate.Checked = (layer.ExportType == ExportType.Template);
                // Runs for every layer type. For non-raster layers it forces screenshot mode with
                // a manual size.
                ShowRasterSettings(layer.Settings);
                // Single, Value-based and Random start disabled and are enabled here only for
                // feature layers.
                rdoSubSingle.Enabled = !RasterLayer;
                rdoSubValue.Enabled = !RasterLayer;
                rdoSubRandom.Enabled = !RasterLayer;
            }
            finally
            {
                _ignoreControls = false;
            }
        }
        private void ShowRandomSettings(ExportLayer layer)
        {
            // Each row's Tag holds the ExportSettings from layer.RandomChoices, and its checkbox
            // mirrors UseSettings. The ItemChecked events raised while rows are added are ignored
            // by the guard when this is called from ShowLayer.
            lstRandomChoices.Items.Clear();
            foreach (ExportSettings settings in layer.RandomChoices)
            {
                ListViewItem item = lstRandomChoices.Items.Add(settings.Name);
                item.Tag = settings;
                item.Checked = settings.UseSettings;
            }
        }
        private void ShowFieldMapSettings(ExportLayer layer)
        {
            ListViewItem item;
            ExportSettings settings, defaultSettings;
            // Key of the catch-all entry, which is always kept in the settings map and always
            // listed first.
            string AllOtherValues = ExportLayer.AllOtherValues;

            // The stored field is selected in the combo, and then the combo's actual selection is
            // written back, so the layer's map field always matches what the combo shows. If
            // GetSelectedValue gives null, Convert.ToString stores an empty string.
            ComboItem.SelectValue(cboFieldMapField, layer.SettingsMapField);
            layer.SettingsMapField = Convert.ToString(ComboItem.GetSelectedValue(cboFieldMapField));
            lstFieldMapValues.BeginUpdate();
            lstFieldMapValues.Items.Clear();
            // The catch-all row goes in first, so it is always index 0. The rename and delete
            // handlers rely on this position to protect it.
            item = lstFieldMapValues.Items.Add(AllOtherValues);
            if (layer.SettingsMap.ContainsKey(AllOtherValues))
            {
                defaultSettings = (ExportSettings)layer.SettingsMap[AllOtherValues];
                item.Tag = defaultSettings;
            }
            else
            {
                // A missing catch-all entry is created and stored in the map, so it persists with
                // the layer.
                defaultSettings = new ExportSettings();
                layer.SettingsMap[AllOtherValues] = defaultSettings;
            }
            item.Tag = defaultSettings;
            item.Checked = defaultSettings.UseSettings;
            foreach (object value in layer.SettingsMap.Keys)
            {
                settings = ((ExportSettings)layer.SettingsMap[value]);
                // The catch-all entry is skipped by reference so it isn't listed twice. Every
                // other key gets a row labelled with value.ToString().
                if (settings != defaultSettings)
                {
                    item = lstFieldMapValues.Items.Add(value.ToString());
                    item.Tag = settings;
                    item.Checked = settings.UseSettings;
                }
            }
            lstFieldMapValues.EndUpdate();
        }
        private void ShowSettings(ExportLayer layer, ExportSettings settings)
        {
            // _settings must be assigned before either Show method runs, because ShowModelSettings
            // reads the model file from it and all per-settings handlers write into it.
            _settings = settings;
            switch (layer.ShapeType)
            {
                case esriGeometryType.esriGeometryPoint:
                case esriGeometryType.esriGeometryMultipoint:
                    ShowModelSettings(settings);
                    break;
                case esriGeometryType.esriGeometryPolyline:
                case esriGeometryType.esriGeometryLine:
                    ShowFeatureSettings(settings);
                    break;
                case esriGeometryType.esriGeometryPolygon:
                    // Copies the layer-wide centroid flag into this settings object before
                    // choosing between the model panel and the feature tabs.
                    _settings.UseCentroidOfPoly = layer.UseCentroidOfPoly;
                    if (layer.UseCentroidOfPoly)                    
                        ShowModelSettings(settings);                    
                    else
                        ShowFeatureSettings(settings);
                    break;
                case esriGeometryType.esriGeometryNull:
                    //raster settings are shown separately from this
                    break;
            }
        }
        /// <summary>
        /// Works on the image options of _layerSettings. The reference and copy options stay
        /// available only when the raster is an image file in a file-system workspace. Otherwise,
        /// and for every non-raster layer, the layer is forced to screenshot mode.
        /// </summary>
        private void ShowRasterSettings(ExportSettings settings)
        {
            if (RasterLayer)
            {
                bool imageType = false;
                try
                {
                    // Any failure here, such as a layer that is not an IDataLayer or a data source
                    // name that is not an IDatasetName, is swallowed and leaves imageType false.
                    IDatasetName ds = ((IDataLayer)_layer).DataSourceName as IDatasetName;
                    IWorkspaceName wn = ds.WorkspaceName;
                    if (wn != null && wn.Type == esriWorkspaceType.esriFileSystemWorkspace)
                    {
                        // The extension is lower-cased, so "ortho.TIF" gives ".tif" and counts as
                        // an image.
                        switch (Path.GetExtension(ds.Name).ToLower())
                        {
                            case ".jpg":
                            case ".png":
                            case ".tif":
                            case ".tiff":
                            case ".jpeg":
                            case ".gif":
                            case ".bmp":
                                imageType = true;
                                break;
                        }
                    }
                }
                catch { }
                if (!imageType)
                {
                    rdoRasterDirectRef.Enabled = false;
                    rdoRasterCopySource.Enabled = false;
                    rdoRasterScreenshot.Checked = true;
                    // The forced screenshot mode is marked as a change only when it differs from
                    // the stored value, so opening an unchanged layer doesn't enable Apply.
                    if (_layerSettings.ImageType != ExportImageType.Screenshot)
                    {
                        _layerSettings.ImageType = ExportImageType.Screenshot;
                        ValueChanged();
                    }
                }
                else
                {
                    rdoRasterDirectRef.Checked = (_layerSettings.ImageType == ExportImageType.Reference);
                    rdoRasterCopySource.Checked = (_layerSettings.ImageType == ExportImageType.Copy);
                    rdoRasterScreenshot.Checked = (_layerSettings.ImageType == ExportImageType.Screenshot);
                }
                rdoImageSizeRaster.Checked = _layerSettings.UseRasterSize;
                rdoImageSizeManual.Checked = !_layerSettings.UseRasterSize;
            }
            else
            {
                rdoRasterDirectRef.Enabled = false;
                rdoRasterCopySource.Enabled = false;
                rdoRasterScreenshot.Checked = true;
                _layerSettings.ImageType = ExportImageType.Screenshot;
                rdoImageSizeRaster.Enabled = false;
                rdoImageSizeManual.Checked = true;
                _layerSettings.UseRasterSize = false;
            }
            // NumericUpDown throws when Value is below Minimum, so a stored size of 0 is shown as
            // 1, the control's minimum.
            udImageWidth.Value = Math.Max(_layerSettings.ImageSize.Width, udImageWidth.Minimum);
            udImageHeight.Value = Math.Max(_layerSettings.ImageSize.Height, udImageHeight.Minimum);
            chkLayerRatio.Checked = _layerSettings.UseLayerAspectRatio;
            // When aspect-ratio mode is stored, the height is recomputed from the width on
            // display.
            if (_layerSettings.UseLayerAspectRatio)
            {
                UpdateImageSize();
            }
        }
        private void ShowModelSettings(ExportSettings settings)
        {
            // Swaps the model panel in place of the top and side tabs. The model file comes from
            // _settings and the remaining values come from the argument; ShowSettings passes the
            // same object for both.
            this.tabFeatures.Visible = false;
            this.pnlModels.Visible = true;
            if (!string.IsNullOrEmpty(_settings.ModelFile))
            {
                // Only the file name is shown; the full path stays in ModelFile.
                this.txtModelFileName.Text = Path.GetFileName(_settings.ModelFile);
            }
            else
            {
                this.txtModelFileName.Text = "";
            }
            this.rdoModelScaleManual.Checked = !settings.UseModelScaleField;
            this.rdoModelScaleField.Checked = settings.UseModelScaleField;
            // The stored values must lie within the controls' ranges (scale 0.01 to 10000,
            // orientation 0 to 359, offset ±1000000), or setting Value throws.
            this.udModelScale.Value = (decimal)settings.ModelScale;
            ComboItem.SelectValue(cboModelScaleField, settings.ModelScaleField);
            this.rdoModelOrientManual.Checked = !settings.UseModelOrientationField;
            this.rdoModelOrientField.Checked = settings.UseModelOrientationField;
            this.udModelOrient.Value = (decimal)settings.ModelOrientation;
            ComboItem.SelectValue(cboModelOrientField, settings.ModelOrientationField);
            this.rdoModelOffsetManual.Checked = !settings.ModelOffset.UseZField;
            this.rdoModelOffsetField.Checked = settings.ModelOffset.UseZField;
            this.udModelOffset.Value = (decimal)settings.ModelOffset.Z;
            ComboItem.SelectValue(cboModelOffsetField, settings.ModelOffset.ZField);
            ShowModelPreview();
        }
        private void ShowFeatureSettings(ExportSettings settings)
        {
            // Shows the top and side tabs in place of the model panel, points the material and
            // offset fields at this settings object, fills the Top tab and then the Sides tab, and
            // finally draws both previews.
            tabFeatures.Visible = true;
            pnlModels.Visible = false;
            _topMaterial = settings.Top.Material;
            _sideMaterial = settings.Sides.Material;
            _topOffset = settings.Top.Offset;
            _sideOffset = settings.Sides.Offset;
            ExportTopSettings top = settings.Top;
            ExportTopSettings sides = settings.Sides;

            //showing/hiding width settings for lines vs. polys
            if (LayerType == esriGeometryType.esriGeometryPolyline || LayerType == esriGeometryType.esriGeometryLine)
            {
                grpSideWidth.Enabled = true;
                grpTopWidth.Enabled = true;
                grpTopWidth.Visible = true;
            }
            else if (LayerType == esriGeometryType.esriGeometryPolygon)
            {
                grpTopWidth.Visible = false;
            }
            //top material settings
            this.rdoTopColor.Checked = (top.Material.MaterialType == ExportMaterialType.Color);
            this.rdoTopTex.Checked = (top.Material.MaterialType == ExportMaterialType.Texture);
            this.cboTopColor.SelectedColor = top.Material.Color;
            if (_topMaterial.LibraryMaterial != null && _topMaterial.LibraryMaterial.Name != null)
            {
                // A library name ending in ".template" is shown without that text, so
                // "Brick.template" appears as "Brick".
                if (_topMaterial.LibraryMaterial.Name.ToLower().EndsWith(".template"))
                {
                    txtTopTextureFile.Text = _topMaterial.LibraryMaterial.Name.Replace(".template", ""); 
                }
                else
                {
                    txtTopTextureFile.Text = _topMaterial.LibraryMaterial.Name;
                }
            }
            else
            {
                txtTopTextureFile.Text = "";
            }
            //top shape settings
            this.rdoTopNone.Checked = !top.Export;
            this.rdoTopFlat.Checked = (top.Export && (top.Surface == ExportSurfaceType.Flat));
            this.rdoTopConform.Checked = (top.Export && (top.Surface == ExportSurfaceType.Conform));
            this.rdoTopHeightManual.Checked = !top.UseHeightField;
            this.rdoTopHeightField.Checked = top.UseHeightField;
            ComboItem.SelectValue(cboTopHeightField, top.HeightField);
            // The top height range is ±100000 and the width range is 0 to 100000; a stored value
            // outside these ranges makes the assignment throw.
            this.udTopHeight.Value = (decimal)top.Height;
            this.rdoTopWidthManual.Checked = !top.UseWidthField;
            this.rdoTopWidthField.Checked = top.UseWidthField;
            this.udTopWidth.Value = (decimal)top.Width;
            ComboItem.SelectValue(cboTopWidthField, top.WidthField);

            //side material settings
            this.rdoSideColor.Checked = (sides.Material.MaterialType == ExportMaterialType.Color);
            this.rdoSideTex.Checked = (sides.Material.MaterialType == ExportMaterialType.Texture);
            this.cboSideColor.SelectedColor = sides.Material.Color;
            if (_sideMaterial.LibraryMaterial != null && _sideMaterial.LibraryMaterial.Name != null)
            {
                if (_sideMaterial.LibraryMaterial.Name.ToLower().EndsWith(".template")) {
                    txtSideTextureFile.Text = _sideMaterial.LibraryMaterial.Name.Replace(".template", ""); 
                }
                else
                {
                    txtSideTextureFile.Text = _sideMaterial.LibraryMaterial.Name;
                }                
            }
            else
            {
                txtSideTextureFile.Text = "";
            }
            //side shape settings
            this.rdoSideJoin.Checked = (sides.Export && (sides.Surface == ExportSurfaceType.JoinToTop));
            this.rdoSideFlat.Checked = (sides.Export && (sides.Surface == ExportSurfaceType.Flat));
            this.rdoSideConform.Checked = (sides.Export && (sides.Surface == ExportSurfaceType.Conform));
            this.rdoSideNone.Checked = !sides.Export;
            this.rdoSideHeightManual.Checked = !sides.UseHeightField;
            this.rdoSideHeightField.Checked = sides.UseHeightField;
            ComboItem.SelectValue(cboSideHeightField, sides.HeightField);
            this.udSideHeight.Value = (decimal)sides.Height;
            this.rdoSideWidthManual.Checked = !sides.UseWidthField;
            this.rdoSideWidthField.Checked = sides.UseWidthField;
            ComboItem.SelectValue(cboSideWidthField, sides.WidthField);
            this.udSideWidth.Value = (decimal)sides.Width;

            ShowTopTexPreview();
            ShowSideTexPreview();
        }
        private LibraryMaterial BrowseLibraryMaterial()
        {
            // Opens the library browser for materials and returns the first chosen item, or null
            // when the returned list is empty. The cast assumes a materials browse returns
            // LibraryMaterial items.
            List<LibraryItem> items = LibraryBrowserWindow.Show(this, "Select Material", LibraryBrowseType.Materials, LibraryBrowseOptions.None);
            if (items.Count > 0)
            {
                return (LibraryMaterial)items[0];
            }
            return null;
        }
        private LibraryItem BrowseLibraryModel()
        {
            // Same as BrowseLibraryMaterial but for models, returning the plain LibraryItem.
            List<LibraryItem> items = LibraryBrowserWindow.Show(this, "Select Model", LibraryBrowseType.Models, LibraryBrowseOptions.None);
            if (items.Count > 0)
            {
                return items[0];
            }
            return null;
        }
        private void UpdateImageSize()
        {
            // Only in aspect-ratio mode: derives the height from the current width and the layer
            // extent, rounded up and capped at the height control's maximum. For example, an
            // extent of 2000 by 1000 gives a ratio of 2, so a width of 512 gives a height of 256.
            // An extent of 300 by 1000 gives 0.3, so a width of 1000 gives 3334.
            if (chkLayerRatio.Checked)
            {
                bool ignore = this._ignoreControls;
                // Saves and restores the previous flag instead of clearing it, so a caller that
                // already suppressed handlers stays suppressed. Setting the height here doesn't
                // run udImageHeight_ValueChanged's write, because this method stores the height
                // itself.
                this._ignoreControls = true;
                try
                {
                    IGeoDataset gds = this._layer as IGeoDataset;
                    // Layers that are not IGeoDataset leave the height unchanged.
                    if (gds != null)
                    {
                        double ratio;
                        if (gds.Extent.Height == 0)
                        {
                            // A zero-height extent uses a ratio of 1, so the height equals the
                            // width instead of dividing by zero.
                            ratio = 1;
                        }
                        else
                        {
                            ratio = gds.Extent.Width / gds.Extent.Height;
                        }
                        this.udImageHeight.Value = Math.Min((int)Math.Ceiling(((double)this.udImageWidth.Value) / ratio), this.udImageHeight.Maximum);
                        _layerSettings.ImageSize = new Size(_layerSettings.ImageSize.Width, (int)udImageHeight.Value);
                    }
                }
                finally
                {
                    this._ignoreControls = ignore;
                }
            }
        }
        //Restricted field lists
        private void ListFields()
        {
            // Rebuilds every field combo from the layer's fields. Numeric fields (double, integer,
            // single, small integer) feed the height, width, scale, orientation and offset combos.
            // Numeric and string fields feed the value-based field combo, and string fields alone
            // feed the model-attribute combo. OnLoad runs this with the guard set; otherwise
            // selecting the first field map item would clear the layer's settings map.
            ComboItem item;
            int i;
            IField f;
            IFieldInfo fi;
            ITableFields tf;

            cboFieldMapField.Items.Clear();
            cboModelAttribute.Items.Clear();
            cboTopHeightField.Items.Clear();
            cboTopWidthField.Items.Clear();
            cboSideHeightField.Items.Clear();
            cboSideWidthField.Items.Clear();
            cboModelScaleField.Items.Clear();
            cboModelOrientField.Items.Clear();
            cboModelOffsetField.Items.Clear();
            try
            {
                tf = _layer as ITableFields;
                if (tf != null)
                {
                    for (i = 0; i <= tf.FieldCount - 1; i++)
                    {
                        f = tf.get_Field(i);
                        fi = tf.get_FieldInfo(i);
                        // The ComboItem carries the field name as its value and the alias for
                        // display. The same item object is added to several combos.
                        item = new ComboItem(f.Name, fi.Alias);
                        // Fields of any other type, such as dates or geometry, appear in no combo.
                        if (f.Type == esriFieldType.esriFieldTypeDouble ||
                            f.Type == esriFieldType.esriFieldTypeInteger ||
                            f.Type == esriFieldType.esriFieldTypeSingle ||
                            f.Type == esriFieldType.esriFieldTypeSmallInteger)
                        {
                            cboTopHeightField.Items.Add(item);
                            cboTopWidthField.Items.Add(item);
                            cboSideHeightField.Items.Add(item);
                            cboSideWidthField.Items.Add(item);
                            cboModelScaleField.Items.Add(item);
                            cboModelOrientField.Items.Add(item);
                            cboModelOffsetField.Items.Add(item);
                        }
                        if (f.Type == esriFieldType.esriFieldTypeDouble ||
                            f.Type == esriFieldType.esriFieldTypeInteger ||
                            f.Type == esriFieldType.esriFieldTypeSingle ||
                            f.Type == esriFieldType.esriFieldTypeSmallInteger ||
                            f.Type == esriFieldType.esriFieldTypeString)
                        {
                            cboFieldMapField.Items.Add(item);
                        }
                        if (f.Type == esriFieldType.esriFieldTypeString)
                        {
                            cboModelAttribute.Items.Add(item);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            if (cboFieldMapField.Items.Count > 0)
                cboFieldMapField.SelectedIndex = 0;
            if (cboModelAttribute.Items.Count > 0)
                cboModelAttribute.SelectedIndex = 0;
            // The seven numeric combos always receive the same items, so a single count check
            // covers all of them.
            if (cboTopHeightField.Items.Count > 0)
            {
                cboTopHeightField.SelectedIndex = 0;
                cboTopWidthField.SelectedIndex = 0;
                cboSideHeightField.SelectedIndex = 0;
                cboSideWidthField.SelectedIndex = 0;
                cboModelScaleField.SelectedIndex = 0;
                cboModelOrientField.SelectedIndex = 0;
                cboModelOffsetField.SelectedIndex = 0;
            }
        }
        private bool ConfirmShareSettings()
        {
            // Asks only when the layer holds more than one settings object, counting random
            // choices plus map entries (the catch-all entry counts too). For example, one random
            // choice and no map entries gives no prompt. No is the default button.
            if ((_layerSettings.RandomChoices.Count + _layerSettings.SettingsMap.Count) > 1)
            {
                DialogResult result = MessageBox.Show(this, "This will apply these settings to all of the random choices and value-based settings " + 
                    "in this layer.  Are you sure you want to do this?", "Scenario 3D", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (result != DialogResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }
        private void ApplySharedTopSettings()
        {
            // Pushes the shown top settings to every other settings object, but only while top
            // sharing is on. The top editing handlers call this after each change.
            if (_layerSettings.SharedTopSettings)
            {
                _layerSettings.ApplySharedTopSettings(_settings);
            }
        }
        private void ApplySharedSideSettings()
        {
            // Side counterpart of ApplySharedTopSettings; the side editing handlers call it after
            // each change.
            if (_layerSettings.SharedSideSettings)
            {
                _layerSettings.ApplySharedSideSettings(_settings);
            }
        }
        private void ApplySharedModelSettings()
        {
            // Model counterpart, pushing scale, orientation and offset choices when model sharing
            // is on.
            if (_layerSettings.SharedModelSettings)
            {
                _layerSettings.ApplySharedModelSettings(_settings);
            }
        }
        private void ValueChanged()
        {
            // Marks the dialog dirty by enabling Apply and relabelling the close button "Cancel";
            // applying reverses both.
            this.btnApply.Enabled = true;
            this.btnCancel.Text = "Cancel";
        }

        //Control Event Handlers
        private void rdoSubSingle_CheckedChanged(object sender, EventArgs e)
        {
            // Single shows the top and side tabs for line and polygon layers and the model panel
            // for point layers. The shared-model checkbox is hidden because there is only one
            // settings object.
            tabFeatures.Visible = (rdoSubSingle.Checked && !PointLayer);
            pnlModels.Visible = (rdoSubSingle.Checked && PointLayer);
            chkSharedModelSettings.Visible = !(rdoSubSingle.Checked);
            if (rdoSubSingle.Checked)
            {
                // Re-enables both panels, which the random-choice list disables when nothing is
                // selected.
                tabFeatures.Enabled = true;
                pnlModels.Enabled = true;

                if (!IgnoreLayerControls)
                {
                    _layerSettings.ExportType = ExportType.Single;
                    ValueChanged();
                }
                // Runs even when suppressed, so loading a layer still displays its single
                // settings.
                ShowSelectedSettings();
            }
        }
        private void rdoSubValue_CheckedChanged(object sender, EventArgs e)
        {
            grpFieldMap.Visible = rdoSubValue.Checked;
            // Both editing panels stay hidden until a value row is shown; ShowSelectedSettings
            // selects the first row, and showing it through ShowSettings reveals the right panel.
            tabFeatures.Visible = false;
            pnlModels.Visible = false;
            if (rdoSubValue.Checked)
            {
                if (!IgnoreLayerControls)
                {
                    _layerSettings.ExportType = ExportType.FieldMap;
                    ValueChanged();
                }
                ShowSelectedSettings();
            }
        }
        private void rdoSubRandom_CheckedChanged(object sender, EventArgs e)
        {
            // Unlike Value-based, this doesn't hide the editing panels; the list selection handler
            // enables or disables them.
            grpRandomChoices.Visible = rdoSubRandom.Checked;
            if (rdoSubRandom.Checked)
            {
                if (!IgnoreLayerControls)
                {
                    _layerSettings.ExportType = ExportType.Random;
                    ValueChanged();
                }
                ShowSelectedSettings();
            }
        }
        private void rdoSubImage_CheckedChanged(object sender, EventArgs e)
        {
            // The image method edits only the layer-level image options, so no per-value settings
            // are shown.
            grpRaster.Visible = rdoSubImage.Checked;
            tabFeatures.Visible = false;
            pnlModels.Visible = false;
            if (!IgnoreLayerControls && rdoSubImage.Checked)
            {
                _layerSettings.ExportType = ExportType.Image;
                ValueChanged();
            }
        }
        private void rdoSubModelAttribute_CheckedChanged(object sender, EventArgs e)
        {
            // The guard is raised while the shared-model checkbox is changed, so its handler
            // neither prompts nor writes. The model-attribute method locks sharing on and disables
            // choosing a single model file. The flag is then cleared regardless of its earlier
            // value, before ExportType is written.
            grpModelAttribute.BringToFront();
            grpModelAttribute.Visible = rdoSubModelAttribute.Checked;
            tabFeatures.Visible = false;
            _ignoreControls = true;
            if (rdoSubModelAttribute.Checked)
            {
                //lock share settings on
                chkSharedModelSettings.Checked = true;
                chkSharedModelSettings.Enabled = false;
                //disable choose a model
                grpChooseModel.Enabled = false;
                //enable model settings
                grpModelOptions.Visible = true;
                pnlModels.Enabled = true;
                ShowSelectedSettings();
            }
            else
            {
                //unlock share settings
                chkSharedModelSettings.Enabled = true;
                // Leaving this method restores the checkbox to the layer's stored sharing flag.
                chkSharedModelSettings.Checked = _layerSettings.SharedModelSettings;
                //enable choose a model
                grpChooseModel.Enabled = true;
            }
            _ignoreControls = false;
            pnlModels.Visible = rdoSubModelAttribute.Checked;
            if (!IgnoreLayerControls && rdoSubModelAttribute.Checked)
            {
                _layerSettings.ExportType = ExportType.ModelAttribute;
                ValueChanged();
            }
        }
        private void rdoSubTemplate_CheckedChanged(object sender, EventArgs e)
        {
            // Saving a template is disabled while the template method itself is in use.
            this.btnSaveTemplate.Enabled = !(rdoSubTemplate.Checked);
            grpTemplate.Visible = rdoSubTemplate.Checked;
            btnBrowseTemplate.Enabled = rdoSubTemplate.Checked;
            if (rdoSubTemplate.Checked)
            {
                // With no stored template, the first row is selected;
                // lstTemplates_SelectedIndexChanged then stores its path as the layer's template.
                if (String.IsNullOrEmpty(_layerSettings.Template))
                {
                    if (lstTemplates.Items.Count > 0)
                    {
                        lstTemplates.Items[0].Selected = true;
                    }
                }
                if (!IgnoreLayerControls)
                {
                    _layerSettings.ExportType = ExportType.Template;
                    ValueChanged();
                }
            }
        }

        private void CreateFieldMapSettings(string fieldName, bool addToList)
        {
            // Adds one ExportSettings to the settings map for each distinct value of the field
            // selected in cboFieldMapField; the fieldName argument is overwritten by that
            // selection. Values already used as keys and DBNull values are skipped. When addToList
            // is true, each new entry is also listed as a checked row.
            IFeatureLayer layer = _layer as IFeatureLayer;
            if (layer != null)
            {
                object uniqueValue;
                ExportSettings settings;
                ListViewItem item;
                IField field;
                esriFieldType fieldType;

                ITableDefinition ld = (ITableDefinition)_layer;
                //temporarily reset the definition query so that we get all the unique values, not just the ones that pass
                string def = ld.DefinitionExpression;
                ld.DefinitionExpression = null;
                fieldName = (string)ComboItem.GetSelectedValue(cboFieldMapField);
                List<object> uniqueValues = ArcUtil.GetUniqueValues(Layer, fieldName, -1);
                // An unknown field is treated as a string field, so its values stay as text.
                field = ArcUtil.GetField(_layer, fieldName);
                if (field == null)
                {
                    fieldType = esriFieldType.esriFieldTypeString;
                }
                else
                {
                    fieldType = field.Type;
                }
                if (addToList)
                {
                    lstFieldMapValues.BeginUpdate();
                }
                foreach (object value in uniqueValues)
                {
                    uniqueValue = value;
                    if (!Convert.IsDBNull(uniqueValue) && (uniqueValue is string))
                    {
                        // Text values are converted by Util.Parse according to the field type
                        // before the key lookup, so they are compared in the same form as typed
                        // keys.
                        uniqueValue = Util.Parse((string)uniqueValue, fieldType);

                    }
                    if (!Convert.IsDBNull(uniqueValue) && (!_layerSettings.SettingsMap.ContainsKey(uniqueValue)))
                    {
                        settings = new ExportSettings();
                        settings.FieldValue = uniqueValue;
                        _layerSettings.SettingsMap[uniqueValue] = settings;
                        if (addToList)
                        {
                            item = lstFieldMapValues.Items.Add(Convert.ToString(uniqueValue));
                            // The row is checked before its Tag is set, so
                            // lstFieldMapValues_ItemChecked finds no settings and ignores that
                            // event.
                            item.Checked = true;
                            item.Tag = settings;
                        }
                    }
                }
                ld.DefinitionExpression = def;
                if (addToList)
                {
                    lstFieldMapValues.EndUpdate();
                }
            }
        }
        private ExportSettings CreateNewFieldMapSetting()
        {
            // Builds a new entry keyed by the default value for the map field's type. It returns
            // null when the field can't be found, in which case the new-value button does nothing.
            IField field;
            ExportSettings settings = null;

            field = ArcUtil.GetField(this.Layer, this._layerSettings.SettingsMapField);
            if (field != null)
            {
                settings = new ExportSettings();
                settings.FieldValue = ArcUtil.GetDefaultValue(field.Type);
            }
            return settings;
        }
        private void cboFieldMapField_SelectedIndexChanged(object sender, EventArgs e)
        {
            string fieldName;

            // Choosing another field discards every entry, including the catch-all.
            // ShowFieldMapSettings then recreates the catch-all and lists only it.
            if (cboFieldMapField.SelectedIndex >= 0 && !IgnoreLayerControls)
            {
                fieldName = (string)ComboItem.GetSelectedValue(cboFieldMapField);
                _layerSettings.SettingsMapField = fieldName;
                _layerSettings.SettingsMap.Clear();
                ShowFieldMapSettings(_layerSettings);                
                ValueChanged();
            }
        }
        private void lstFieldMapValues_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Delete stays disabled while the catch-all row, always at index 0, is selected.
            this.btnDeleteFieldMapItem.Enabled = lstFieldMapValues.SelectedItems.Count > 0 && !lstFieldMapValues.Items[0].Selected;
            if (lstFieldMapValues.SelectedItems.Count == 1)
            {
                // Re-enables the panels before showing the selected row's settings through
                // ShowSettings.
                this.tabFeatures.Enabled = true;
                this.pnlModels.Enabled = true;
                ListViewItem item = this.lstFieldMapValues.SelectedItems[0];
                ExportSettings settings = (ExportSettings)item.Tag;
                ShowSettings(this._layerSettings, settings);
            }

        }
        private void lstFieldMapValues_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            ExportSettings settings;
            object oldValue, newValue;
            ListViewItem item;

            // An empty or null label, which the ListView reports when the text was left unchanged,
            // cancels the edit.
            if (String.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }
            item = this.lstFieldMapValues.Items[e.Item];

            // The label is compared with every other row's text, so two rows can't show the same
            // value.
            foreach (ListViewItem item2 in this.lstFieldMapValues.Items)
            {
                if ((item2 != item) && (item2.Text == e.Label))
                {
                    MessageBox.Show(this, "That field value is already being used", "Scenario 3D");
                    e.CancelEdit = true;
                    break;
                }
            }
            if ((!e.CancelEdit))
            {
                settings = (ExportSettings)item.Tag;
                oldValue = settings.FieldValue;
                // GetSettingsMapValue turns the text into a key of the map field's type; null
                // means the text is not a valid value.
                newValue = _layerSettings.GetSettingsMapValue(e.Label);
                if (newValue == null)
                {
                    MessageBox.Show(this, String.Format("'{0}' is not a valid field value.", e.Label), "Scenario 3D");
                    e.CancelEdit = true;
                }
                else if (!object.Equals(oldValue, newValue))
                {
                    // Re-keys the entry by adding it under the new value before removing the old
                    // key, so it stays in the map throughout. Equal values skip this step.
                    _layerSettings.SettingsMap[newValue] = settings;
                    _layerSettings.SettingsMap.Remove(oldValue);
                    settings.FieldValue = newValue;
                }
                ValueChanged();
            }
        }
        private void lstFieldMapValues_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            // The catch-all row can't be renamed.
            if (e.Item == 0)
            {
                e.CancelEdit = true;
            }
        }
        private void lstFieldMapValues_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (!IgnoreLayerControls)
            {
                // Checking a row sets whether that value's settings are used. Rows whose Tag is
                // not yet set, such as ones just added and checked, are ignored.
                ExportSettings settings = e.Item.Tag as ExportSettings;
                if (settings != null)
                {
                    settings.UseSettings = e.Item.Checked;
                    ValueChanged();
                }
            }
        }
        private void btnNewFieldMapItem_Click(object sender, EventArgs e)
        {
            // Adds a row keyed by the field type's default value and opens its label for editing,
            // so the user types the real value. A second click before renaming does nothing,
            // because the default key already exists.
            ExportSettings settings = CreateNewFieldMapSetting();
            if (settings != null && !_layerSettings.SettingsMap.ContainsKey(settings.FieldValue))
            {
                _layerSettings.SettingsMap[settings.FieldValue] = settings;
                ListViewItem item = this.lstFieldMapValues.Items.Add(Convert.ToString(settings.FieldValue));
                item.Checked = true;
                item.Tag = settings;
                lstFieldMapValues.SelectedItems.Clear();
                item.Selected = true;
                item.BeginEdit();
            }
        }
        private void btnDeleteFieldMapItem_Click(object sender, EventArgs e)
        {
            ExportSettings settings;

            // The catch-all row is never deleted. After removal the catch-all row is selected,
            // which shows its settings.
            if (lstFieldMapValues.SelectedItems.Count > 0 && !lstFieldMapValues.Items[0].Selected)
            {
                foreach (ListViewItem item in lstFieldMapValues.SelectedItems)
                {
                    settings = (ExportSettings)item.Tag;
                    this._layerSettings.SettingsMap.Remove(settings.FieldValue);
                    this.lstFieldMapValues.Items.Remove(item);
                }
                ValueChanged();
                this.lstFieldMapValues.Items[0].Selected = true;
            }
        }
        private void btnAddAllFieldMapItems_Click(object sender, EventArgs e)
        {
            // Adds every distinct value of the selected field that isn't mapped yet, through
            // CreateFieldMapSettings.
            this.CreateFieldMapSettings((string)ComboItem.GetSelectedValue(cboFieldMapField), true);
            ValueChanged();
        }
        private string GetNewRandomChoiceName()
        {
            // Finds the next unused default name. The plain name counts as 1, and each "New Random
            // Choice (n)" raises the next number to n+1. For example, with "New Random Choice" and
            // "New Random Choice (3)" listed in that order, the result is "New Random Choice (4)".
            // With none of these names, the plain name is returned.
            Regex re;
            int num;
            int lastNew = -1;
            // The match ignores case and is not anchored, so the name can have other text around
            // it.
            re = new Regex("New Random Choice \\([0-9]*\\)", RegexOptions.IgnoreCase);
            foreach (ListViewItem item in lstRandomChoices.Items)
            {
                if (item.Text.ToLower() == "new random choice")
                {
                    lastNew = 1;
                }
                else if (re.IsMatch(item.Text))
                {
                    try
                    {
                        // The prefix "New Random Choice (" is 19 characters long, and the length
                        // minus 20 also drops the closing bracket. For example, "New Random Choice
                        // (3)" has 21 characters and yields "3". Text that doesn't parse is
                        // ignored.
                        num = int.Parse(item.Text.Substring(19, item.Text.Length - 20));
                        if (num >= lastNew)
                        {
                            lastNew = num + 1;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            if (lastNew == -1)
            {
                return "New Random Choice";
            }
            else
            {
                return String.Format("New Random Choice ({0})", lastNew);
            }
        }

        private void btnNewRandomChoice_Click(object sender, EventArgs e)
        {
            ExportSettings settings = new ExportSettings();
            settings.Name = GetNewRandomChoiceName();
            // The polygon centroid checkbox is copied into the layer when a choice is added.
            this._layerSettings.UseCentroidOfPoly = chkBoxCentroidPoly.Checked;
            this._layerSettings.RandomChoices.Add(settings);
            ListViewItem item = lstRandomChoices.Items.Add(settings.Name);
            item.Tag = settings;
            item.Checked = settings.UseSettings;
            lstRandomChoices.SelectedItems.Clear();
            // Focuses the list before selecting the new row; selecting it raises
            // lstRandomChoices_SelectedIndexChanged, which shows its settings.
            lstRandomChoices.Select();
            item.Selected = true;
            ValueChanged();
        }
        private void btnDeleteRandomChoice_Click(object sender, EventArgs e)
        {
            ExportSettings settings;

            // Removes the selected choices from the layer and from the list.
            if (lstRandomChoices.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in lstRandomChoices.SelectedItems)
                {
                    settings = (ExportSettings)item.Tag;
                    this._layerSettings.RandomChoices.Remove(settings);
                    this.lstRandomChoices.Items.Remove(item);
                }
                ValueChanged();
            }
        }
        private void lstRandomChoices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The editing panels are disabled unless exactly one choice is selected, so every edit
            // has one target.
            this.btnDeleteRandomChoice.Enabled = lstRandomChoices.SelectedItems.Count > 0;
            if (lstRandomChoices.SelectedItems.Count == 1)
            {
                this.pnlModels.Enabled = true;
                this.tabFeatures.Enabled = true;
                ListViewItem item = this.lstRandomChoices.SelectedItems[0];
                ExportSettings settings = (ExportSettings)item.Tag;
                ShowSettings(this._layerSettings, settings);
            }
            else
            {
                this.pnlModels.Enabled = false;
                this.tabFeatures.Enabled = false;
            }
        }
        private void lstRandomChoices_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            try
            {
                // A null or blank label cancels the rename. Any exception while renaming is
                // swallowed.
                if (e.Label == null || e.Label.Trim() == "")
                {
                    e.CancelEdit = true;
                }
                else
                {
                    ListViewItem item = lstRandomChoices.Items[e.Item];
                    ExportSettings settings = (ExportSettings)item.Tag;
                    settings.Name = e.Label;
                    this.ValueChanged();
                }
            }
            catch
            {
            }
        }
        private void lstRandomChoices_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Checking a row sets whether that random choice is used. The guard skips the check
            // events raised while ShowRandomSettings fills the list.
            if (!this.IgnoreLayerControls)
            {
                ListViewItem item = e.Item;
                if (item != null)
                {
                    ExportSettings settings = (ExportSettings)item.Tag;
                    if (settings != null)
                    {
                        settings.UseSettings = item.Checked;
                    }
                }
                this.ValueChanged();
            }
        }

        private void ShowTopTexPreview()
        {
            // Color mode paints the box background and clears the image. Texture mode renders
            // _topMaterial at the box size minus 2 for the border, for example 128 by 128 in the
            // 130 pixel box. The details button is enabled only if a preview image was produced.
            if (rdoTopColor.Checked)
            {
                pctTopTexPreview.BackColor = this.cboTopColor.SelectedColor;
                pctTopTexPreview.Image = null;
            }
            else
            {
                pctTopTexPreview.BackColor = System.Drawing.Color.Transparent;
                pctTopTexPreview.Image = _topMaterial.MakePreview(10, 10, pctTopTexPreview.Width - 2, pctTopTexPreview.Height - 2);
                btnTopTexDetails.Enabled = (pctTopTexPreview.Image != null);
            }
        }
        private void rdoTopColor_CheckedChanged(object sender, EventArgs e)
        {
            // The color combo is usable only in color mode. Switching redraws the preview and,
            // unless suppressed, stores the material type.
            cboTopColor.Enabled = rdoTopColor.Checked;
            if (rdoTopColor.Checked)
            {
                ShowTopTexPreview();
                if (!IgnoreSettingControls)
                {
                    _settings.Top.Material.MaterialType = ExportMaterialType.Color;
                    ValueChanged();
                }
            }
        }
        private void rdoTopTex_CheckedChanged(object sender, EventArgs e)
        {
            btnTopBrowseTexLib.Enabled = rdoTopTex.Checked;
            if (rdoTopTex.Checked)
            {
                ShowTopTexPreview();
                if (!IgnoreSettingControls)
                {
                    _settings.Top.Material.MaterialType = ExportMaterialType.Texture;
                    ValueChanged();
                }
            }
        }
        private void cboTopColor_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The preview follows the combo even during suppressed updates, but the color is
            // stored only when the guard is off.
            if (rdoTopColor.Checked)
            {
                ShowTopTexPreview();
            }
            if (!IgnoreSettingControls)
            {
                _settings.Top.Material.Color = cboTopColor.SelectedColor;
                ValueChanged();
            }
        }
        private void btnTopBrowseTexLib_Click(object sender, EventArgs e)
        {
            // Puts the chosen library material on _topMaterial, the material ShowFeatureSettings
            // took from the shown settings. The box shows the file name of its Location, whereas
            // ShowFeatureSettings shows its Name.
            LibraryMaterial mat = BrowseLibraryMaterial();
            if (mat != null)
            {
                _topMaterial.LibraryMaterial = mat; 
                btnTopTexDetails.Enabled = true;
                txtTopTextureFile.Text = Path.GetFileName(_topMaterial.LibraryMaterial.Location);
                ShowTopTexPreview();
                ValueChanged();
            }
        }
        private void btnTopTexDetails_Click(object sender, EventArgs e)
        {
            if (_topMaterial != null)
            {
                // Edits the top material in a separate dialog; on OK, the dialog's material is
                // copied into _topMaterial and the preview is redrawn.
                TextureSettingsWindow wnd = new TextureSettingsWindow();
                wnd.Material = _topMaterial;
                if (wnd.ShowDialog(this) == DialogResult.OK)
                {
                    wnd.Material.CopyTo(_topMaterial);
                    ShowTopTexPreview();
                    ValueChanged();
                }
            }
        }
        private void chkSharedTopSettings_CheckedChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                // The flag is stored before ApplySharedTopSettings is called, because that method
                // reads it.
                _layerSettings.SharedTopSettings = chkSharedTopSettings.Checked;
                if (chkSharedTopSettings.Checked && ConfirmShareSettings())
                {
                    ApplySharedTopSettings();
                }
                else if (chkSharedTopSettings.Checked)
                {
                    // Refused: unticking the box runs this handler again, which clears the flag.
                    chkSharedTopSettings.Checked = false;
                }
                ValueChanged();
            }
        }
        private void rdoTopHeightManual_CheckedChanged(object sender, EventArgs e)
        {
            // Manual height makes the numeric box usable. Like the other top shape handlers, it
            // stores the change and then pushes it to other settings objects when top sharing is
            // on.
            udTopHeight.Enabled = rdoTopHeightManual.Checked;
            if (!IgnoreSettingControls && rdoTopHeightManual.Checked)
            {
                _settings.Top.UseHeightField = false;
                ApplySharedTopSettings();
                ValueChanged();
            }
        }
        private void rdoTopHeightField_CheckedChanged(object sender, EventArgs e)
        {
            cboTopHeightField.Enabled = rdoTopHeightField.Checked;
            if (!IgnoreSettingControls && rdoTopHeightField.Checked)
            {
                _settings.Top.UseHeightField = true;
                // The currently selected field is stored too, because SelectedIndexChanged won't
                // fire if the combo keeps its selection.
                _settings.Top.HeightField = (string)ComboItem.GetSelectedValue(cboTopHeightField);
                ApplySharedTopSettings();
                ValueChanged();
            }
        }
        private void udTopHeight_ValueChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.Top.Height = (float)udTopHeight.Value;
                ApplySharedTopSettings();
                ValueChanged();
            }
        }
        private void cboTopHeightField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.Top.HeightField = (string)ComboItem.GetSelectedValue(cboTopHeightField);
                ApplySharedTopSettings();
                ValueChanged();
            }
        }
        private void rdoTopFlat_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoTopFlat.Checked)
            {
                // Flat and Conform both turn top export on and enable the height group.
                grpTopExtrude.Enabled = true;
                if (!IgnoreSettingControls)
                {
                    _settings.Top.Export = true;
                    _settings.Top.Surface = ExportSurfaceType.Flat;
                    ApplySharedTopSettings();
                    ValueChanged();
                }
            }
        }
        private void rdoTopConform_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoTopConform.Checked)
            {
                grpTopExtrude.Enabled = true;
                if (!IgnoreSettingControls)
                {
                    _settings.Top.Export = true;
                    _settings.Top.Surface = ExportSurfaceType.Conform;
                    ApplySharedTopSettings();
                    ValueChanged();
                }
            }
        }
        private void rdoTopNone_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both check and uncheck. When Flat or Conform becomes checked, this handler
            // also stores Export true, and theirs then sets the surface.
            if (rdoTopNone.Checked)
            {
                grpTopExtrude.Enabled = false;
            }
            if (!IgnoreSettingControls)
            {
                _settings.Top.Export = !rdoTopNone.Checked;
                ApplySharedTopSettings();
                ValueChanged();
            }
        }
        private void rdoTopWidthManual_CheckedChanged(object sender, EventArgs e)
        {
            // Width edits mirror the height handlers. Apply later copies this top width onto the
            // sides.
            udTopWidth.Enabled = rdoTopWidthManual.Checked;
            if (!IgnoreSettingControls && rdoTopWidthManual.Checked)
            {
                _settings.Top.UseWidthField = false;
                ApplySharedTopSettings();
                ValueChanged();
            }
        }
        private void rdoTopWidthField_CheckedChanged(object sender, EventArgs e)
        {
            cboTopWidthField.Enabled = rdoTopWidthField.Checked;
            if (!IgnoreSettingControls && rdoTopWidthField.Checked)
            {
                _settings.Top.UseWidthField = true;
                _settings.Top.WidthField = (string)ComboItem.GetSelectedValue(cboTopWidthField);
                ApplySharedTopSettings();
                ValueChanged();
            }
        }
        private void udTopWidth_ValueChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.Top.Width = (float)udTopWidth.Value;
                ApplySharedTopSettings();
                ValueChanged();
            }
        }
        private void cboTopWidthField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.Top.WidthField = (string)ComboItem.GetSelectedValue(cboTopWidthField);
                ApplySharedTopSettings();
                ValueChanged();
            }
        }

        private void ShowSideTexPreview()
        {
            // Side version of ShowTopTexPreview, using _sideMaterial and the side preview box.
            if (rdoSideColor.Checked)
            {
                pctSideTexPreview.BackColor = this.cboSideColor.SelectedColor;
                pctSideTexPreview.Image = null;
            }
            else
            {
                pctSideTexPreview.BackColor = System.Drawing.Color.Transparent;
                pctSideTexPreview.Image = _sideMaterial.MakePreview(10, 10, pctSideTexPreview.Width - 2, pctSideTexPreview.Height - 2);
                btnSideTexDetails.Enabled = (pctSideTexPreview.Image != null); 
            }
        }
        private void rdoSideColor_CheckedChanged(object sender, EventArgs e)
        {
            // Side counterparts of the top material handlers, writing into
            // _settings.Sides.Material.
            cboSideColor.Enabled = rdoSideColor.Checked;
            if (rdoSideColor.Checked)
            {
                ShowSideTexPreview();
                if (!IgnoreSettingControls)
                {
                    _settings.Sides.Material.MaterialType = ExportMaterialType.Color;
                    ValueChanged();
                }
            }
        }
        private void rdoSideTex_CheckedChanged(object sender, EventArgs e)
        {
            btnSideBrowseTexLib.Enabled = rdoSideTex.Checked;
            if (rdoSideTex.Checked)
            {
                ShowSideTexPreview();
                if (!IgnoreSettingControls)
                {
                    _settings.Sides.Material.MaterialType = ExportMaterialType.Texture;
                    ValueChanged();
                }
            }
        }
        private void cboSideColor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (rdoSideColor.Checked)
            {
                ShowSideTexPreview();
            }
            if (!IgnoreSettingControls)
            {
                _settings.Sides.Material.Color = cboSideColor.SelectedColor;
                ValueChanged();
            }
        }
        private void btnSideBrowseTexLib_Click(object sender, EventArgs e)
        {
            // Puts the chosen material on _sideMaterial and shows the file name of its Location.
            LibraryMaterial mat = BrowseLibraryMaterial();
            if (mat != null)
            {
                _sideMaterial.LibraryMaterial = mat;
                btnSideTexDetails.Enabled = true;
                txtSideTextureFile.Text = Path.GetFileName(_sideMaterial.LibraryMaterial.Location);
                ShowSideTexPreview();
                ValueChanged();
            }
        }
        private void btnSideTexDetails_Click(object sender, EventArgs e)
        {
            if (_sideMaterial != null)
            {
                // Edits the side material in a separate dialog; on OK the result is copied into
                // _sideMaterial.
                TextureSettingsWindow wnd = new TextureSettingsWindow();
                wnd.Material = _sideMaterial;
                if (wnd.ShowDialog(this) == DialogResult.OK)
                {
                    wnd.Material.CopyTo(_sideMaterial);
                    ShowSideTexPreview();
                    ValueChanged();
                }
            }
        }
        private void chkSharedSideSettings_CheckedChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                // Same sequence as the top sharing checkbox, using the side sharing flag.
                _layerSettings.SharedSideSettings = chkSharedSideSettings.Checked;
                if (chkSharedSideSettings.Checked && ConfirmShareSettings())
                {
                    ApplySharedSideSettings();
                }
                else if (chkSharedSideSettings.Checked)
                {
                    // Refused: unticking the box runs this handler again, which clears the flag.
                    chkSharedSideSettings.Checked = false;
                }
                ValueChanged();
            }
        }
        private void rdoSideJoin_CheckedChanged(object sender, EventArgs e)
        {
            // Joined sides follow the top, so their own height and width groups are disabled.
            if (rdoSideJoin.Checked)
            {
                grpSideExtrude.Enabled = false;
                grpSideWidth.Enabled = false;
                if (!IgnoreSettingControls)
                {
                    _settings.Sides.Export = true;
                    _settings.Sides.Surface = ExportSurfaceType.JoinToTop;
                    ApplySharedSideSettings();
                    ValueChanged();
                }
            }
        }
        private void rdoSideFlat_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoSideFlat.Checked)
            {
                grpSideExtrude.Enabled = true;
                // The width group is enabled only for line layers.
                grpSideWidth.Enabled = LineLayer;
                if (!IgnoreSettingControls)
                {
                    _settings.Sides.Export = true;
                    _settings.Sides.Surface = ExportSurfaceType.Flat;
                    ApplySharedSideSettings();
                    ValueChanged();
                }
            }
        }
        private void rdoSideConform_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoSideConform.Checked)
            {
                grpSideExtrude.Enabled = true;
                grpSideWidth.Enabled = LineLayer;
                if (!IgnoreSettingControls)
                {
                    _settings.Sides.Export = true;
                    _settings.Sides.Surface = ExportSurfaceType.Conform;
                    ApplySharedSideSettings();
                    ValueChanged();
                }
            }
        }
        private void rdoSideNone_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both check and uncheck, so any other side type being checked stores Export
            // true here before its own handler sets the surface.
            if (rdoSideNone.Checked)
            {
                grpSideExtrude.Enabled = false;
                grpSideWidth.Enabled = false;
            }
            if (!IgnoreSettingControls)
            {
                _settings.Sides.Export = !rdoSideNone.Checked;
                ApplySharedSideSettings();
                ValueChanged();
            }
        }
        private void rdoSideHeightManual_CheckedChanged(object sender, EventArgs e)
        {
            // Side height and width handlers mirror the top ones and push to other settings
            // objects when side sharing is on.
            udSideHeight.Enabled = rdoSideHeightManual.Checked;
            if (!IgnoreSettingControls && rdoSideHeightManual.Checked)
            {
                _settings.Sides.UseHeightField = false;
                ApplySharedSideSettings();
                ValueChanged();
            }
        }
        private void rdoSideHeightField_CheckedChanged(object sender, EventArgs e)
        {
            cboSideHeightField.Enabled = rdoSideHeightField.Checked;
            if (!IgnoreSettingControls && rdoSideHeightField.Checked)
            {
                _settings.Sides.UseHeightField = true;
                _settings.Sides.HeightField = (string)ComboItem.GetSelectedValue(cboSideHeightField);
                ApplySharedSideSettings();
                ValueChanged();
            }
        }
        private void udSideHeight_ValueChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.Sides.Height = (float)udSideHeight.Value;
                ApplySharedSideSettings();
                ValueChanged();
            }
        }
        private void cboSideHeightField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.Sides.HeightField = (string)ComboItem.GetSelectedValue(cboSideHeightField);
                ApplySharedSideSettings();
                ValueChanged();
            }
        }
        private void rdoSideWidthManual_CheckedChanged(object sender, EventArgs e)
        {
            udSideWidth.Enabled = rdoSideWidthManual.Checked;
            if (!IgnoreSettingControls && rdoSideWidthManual.Checked)
            {
                _settings.Sides.UseWidthField = false;
                ApplySharedSideSettings();
                ValueChanged();
            }
        }
        private void rdoSideWidthField_CheckedChanged(object sender, EventArgs e)
        {
            cboSideWidthField.Enabled = rdoSideWidthField.Checked;
            if (!IgnoreSettingControls && rdoSideWidthField.Checked)
            {
                _settings.Sides.UseWidthField = true;
                _settings.Sides.WidthField = (string)ComboItem.GetSelectedValue(cboSideWidthField);
                ApplySharedSideSettings();
                ValueChanged();
            }
        }
        private void udSideWidth_ValueChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.Sides.Width = (float)udSideWidth.Value;
                ApplySharedSideSettings();
                ValueChanged();
            }
        }
        private void cboSideWidthField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.Sides.WidthField = (string)ComboItem.GetSelectedValue(cboSideWidthField);
                ApplySharedSideSettings();
                ValueChanged();
            }
        }

        private void ShowModelPreview()
        {
            // Resizes the picture box to the thumbnail's shape with its longer side at 156 pixels.
            // For example, a 200 by 100 thumbnail gives 156 by 78 and a 100 by 200 one gives 78 by
            // 156. Any failure is swallowed and leaves the previous image. An empty model file
            // clears the picture.
            Image img;
            double ratio;
            if (!String.IsNullOrEmpty(_settings.ModelFile))
            {
                try
                {
                    string path = Library.GetFullPath(_settings.ModelFile);
                    LibraryItem item = Library.MakeLibraryItem(path);
                    img = item.LargeThumbnail;
                    ratio = (double)img.Width / img.Height;
                    if (img.Width > img.Height)
                    {
                        pctModelPreview.Size = new Size(156, (int)(156D / ratio));
                    }
                    else if (img.Height > img.Width)
                    {
                        pctModelPreview.Size = new Size((int)(156 * ratio), 156);
                    }
                    else
                    {
                        pctModelPreview.Size = new Size(156, 156);
                    }
                    pctModelPreview.Image = item.LargeThumbnail;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                pctModelPreview.Image = null;
            } 
        }
        private void btnBrowseModelFile_Click(object sender, EventArgs e)
        {
            // Stores the library item's full Location as the model file and shows only its file
            // name. This doesn't push the file to other settings objects, even when model sharing
            // is on.
            LibraryItem model = BrowseLibraryModel();
            if (model != null)
            {
                _settings.ModelFile = model.Location;
                this.txtModelFileName.Text = Path.GetFileName(model.Location);
                ShowModelPreview();
                ValueChanged();
            }
        }
        private void chkSharedModelSettings_CheckedChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                // Same sequence as the top sharing checkbox, using the model sharing flag. The
                // model-attribute method sets this box while the guard is on, so that change
                // doesn't reach here.
                _layerSettings.SharedModelSettings = chkSharedModelSettings.Checked;
                if (chkSharedModelSettings.Checked && ConfirmShareSettings())
                {
                    ApplySharedModelSettings();
                }
                else if (chkSharedModelSettings.Checked)
                {
                    // Refused: unticking the box runs this handler again, which clears the flag.
                    chkSharedModelSettings.Checked = false;
                }
                ValueChanged();
            }
        }
        private void rdoModelScaleManual_CheckedChanged(object sender, EventArgs e)
        {
            // Scale, orientation and offset handlers each store their value and then push it to
            // other settings objects when model sharing is on.
            this.udModelScale.Enabled = rdoModelScaleManual.Checked;
            if (!IgnoreSettingControls && rdoModelScaleManual.Checked)
            {
                _settings.UseModelScaleField = false;
                ApplySharedModelSettings();
                ValueChanged();
            }

        }
        private void rdoModelScaleField_CheckedChanged(object sender, EventArgs e)
        {
            // The selected field is stored with the switch, because the combo may already hold the
            // wanted field.
            this.cboModelScaleField.Enabled = rdoModelScaleField.Checked;
            if (!IgnoreSettingControls && rdoModelScaleField.Checked)
            {
                _settings.UseModelScaleField = true;
                _settings.ModelScaleField = (string)ComboItem.GetSelectedValue(cboModelScaleField);
                ApplySharedModelSettings();
                ValueChanged();
            }
        }
        private void udModelScale_ValueChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.ModelScale = (float)udModelScale.Value;
                ApplySharedModelSettings();
                ValueChanged();
            }
        }
        private void cboModelScaleField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.ModelScaleField = (string)ComboItem.GetSelectedValue(cboModelScaleField);
                ApplySharedModelSettings();
                ValueChanged();
            }
        }
        private void rdoModelOrientManual_CheckedChanged(object sender, EventArgs e)
        {
            this.udModelOrient.Enabled = rdoModelOrientManual.Checked;
            if (!IgnoreSettingControls && rdoModelOrientManual.Checked)
            {
                _settings.UseModelOrientationField = false;
                ApplySharedModelSettings();
                ValueChanged();
            }
        }
        private void rdoModelOrientField_CheckedChanged(object sender, EventArgs e)
        {
            this.cboModelOrientField.Enabled = rdoModelOrientField.Checked;
            if (!IgnoreSettingControls && rdoModelOrientField.Checked)
            {
                _settings.UseModelOrientationField = true;
                _settings.ModelOrientationField = (string)ComboItem.GetSelectedValue(cboModelOrientField);
                ApplySharedModelSettings();
                ValueChanged();
            }

        }
        private void udModelOrient_ValueChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.ModelOrientation = (float)udModelOrient.Value;
                ApplySharedModelSettings();
                ValueChanged();
            }

        }
        private void cboModelOrientField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.ModelOrientationField = (string)ComboItem.GetSelectedValue(cboModelOrientField);
                ApplySharedModelSettings();
                ValueChanged();
            }
        }
        private void rdoModelOffsetManual_CheckedChanged(object sender, EventArgs e)
        {
            this.udModelOffset.Enabled = rdoModelOffsetManual.Checked;
            if (!IgnoreSettingControls && rdoModelOffsetManual.Checked)
            {
                _settings.ModelOffset.UseZField = false;
                ApplySharedModelSettings();
                ValueChanged();
            }
        }
        private void rdoModelOffsetField_CheckedChanged(object sender, EventArgs e)
        {
            this.cboModelOffsetField.Enabled = rdoModelOffsetField.Checked;
            if (!IgnoreSettingControls && rdoModelOffsetField.Checked)
            {
                _settings.ModelOffset.UseZField = true;
                _settings.ModelOffset.ZField = (string)ComboItem.GetSelectedValue(cboModelOffsetField);
                ApplySharedModelSettings();
                ValueChanged();
            }

        }
        private void udModelOffset_ValueChanged(object sender, EventArgs e)
        {
            // Guarded by _ignoreControls alone, so _settings must already be set whenever this
            // fires outside a suppressed update.
            if (!_ignoreControls)
            {
                _settings.ModelOffset.Z = (float)udModelOffset.Value;
                ApplySharedModelSettings();
                ValueChanged();
            }
        }
        private void cboModelOffsetField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!IgnoreSettingControls)
            {
                _settings.ModelOffset.ZField = (string)ComboItem.GetSelectedValue(cboModelOffsetField);
                ApplySharedModelSettings();
                ValueChanged();
            }
        }
        private void rdoRasterDirectRef_CheckedChanged(object sender, EventArgs e)
        {
            // A referenced source is used as it is, so the image size options don't apply and are
            // disabled.
            if (rdoRasterDirectRef.Checked)
            {
                grpImageSize.Enabled = false;
                if (!IgnoreLayerControls)
                {
                    _layerSettings.ImageType = ExportImageType.Reference;
                    ValueChanged();
                }
            }
        }

        private void rdoRasterCopySource_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoRasterCopySource.Checked)
            {
                // Copy and screenshot modes both produce an image of a chosen size, so they enable
                // the size group.
                grpImageSize.Enabled = true;
                if (!IgnoreLayerControls)
                {
                    _layerSettings.ImageType = ExportImageType.Copy;
                    ValueChanged();
                }
            }
        }
        private void rdoRasterScreenshot_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoRasterScreenshot.Checked)
            {
                grpImageSize.Enabled = true;
                if (!IgnoreLayerControls)
                {
                    _layerSettings.ImageType = ExportImageType.Screenshot;
                    ValueChanged();
                }
            }
        }
        private void rdoImageSizeRaster_CheckedChanged(object sender, EventArgs e)
        {
            // The source raster's own size makes the manual width and height panel unusable.
            if (rdoImageSizeRaster.Checked)
            {
                pnlImageSizeManual.Enabled = false;
                if (!IgnoreLayerControls)
                {
                    _layerSettings.UseRasterSize = true;
                    ValueChanged();
                }
            }
        }
        private void rdoImageSizeManual_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoImageSizeManual.Checked)
            {
                pnlImageSizeManual.Enabled = true;
                if (!IgnoreLayerControls)
                {
                    _layerSettings.UseRasterSize = false;
                    ValueChanged();
                }
            }

        }
        private void udImageWidth_ValueChanged(object sender, EventArgs e)
        {
            // Stores the new width and then, in aspect-ratio mode, derives and stores the height
            // through UpdateImageSize.
            if (!IgnoreLayerControls)
            {
                _layerSettings.ImageSize = new System.Drawing.Size((int)udImageWidth.Value, _layerSettings.ImageSize.Height);
                UpdateImageSize();
                ValueChanged();
            }
        }
        private void udImageHeight_ValueChanged(object sender, EventArgs e)
        {
            if (!IgnoreLayerControls)
            {
                // Height is only editable when aspect-ratio mode is off, since
                // chkLayerRatio_CheckedChanged disables this box otherwise.
                _layerSettings.ImageSize = new System.Drawing.Size(_layerSettings.ImageSize.Width, (int)udImageHeight.Value);
                ValueChanged();
            }
        }
        private void chkLayerRatio_CheckedChanged(object sender, EventArgs e)
        {
            // Locks the height box while aspect-ratio mode is on, and recomputes the height as
            // soon as the mode is switched on.
            this.udImageHeight.Enabled = !this.chkLayerRatio.Checked;
            if (!IgnoreLayerControls)
            {
                _layerSettings.UseLayerAspectRatio = chkLayerRatio.Checked;
                UpdateImageSize();
                ValueChanged();
            }
        }

        //Model Attribute Settings
        private void ListModelFieldValues()
        {
            // Fills the read-only value list with the distinct values of the selected string
            // attribute, as text, so the user can see what the attribute holds.
            lstModelFieldValues.Items.Clear();
            if (cboModelAttribute.SelectedIndex >= 0)
            {
                ITable tbl = (ITable)_layer;
                List<object> values = ArcUtil.GetUniqueValues(_layer, (string)ComboItem.GetSelectedValue(cboModelAttribute), 50);
                foreach (object val in values)
                {
                    lstModelFieldValues.Items.Add(Convert.ToString(val));
                }
            }

        }
        private void cboModelAttribute_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The value list is refreshed even during suppressed updates. The layer's model field
            // is stored only when the guard is off.
            this.ListModelFieldValues();
            if (!IgnoreLayerControls && cboModelAttribute.SelectedIndex >= 0 && this._layerSettings != null)
            {
                _layerSettings.ModelField = (string)ComboItem.GetSelectedValue(cboModelAttribute);
            }
        }


        private string GetTemplateFolder()
        {
            // Returns the library's LayerTemplates subfolder for this geometry, for example
            // LayerTemplates\Polygon for a polygon layer. Any other type, including
            // esriGeometryLine and the null type of non-feature layers, maps to Raster.
            string folder = System.IO.Path.Combine(FixedSettings.LibraryRoot, "LayerTemplates");
            string ltype;
            switch (LayerType)
            {
                case esriGeometryType.esriGeometryPoint:
                case esriGeometryType.esriGeometryMultipoint:
                    ltype = "Point";
                    break;
                case esriGeometryType.esriGeometryPolyline:
                    ltype = "Line";
                    break;
                case esriGeometryType.esriGeometryPolygon:
                    ltype = "Polygon";
                    break;
                default:
                    ltype = "Raster";
                    break;
            }
            folder = System.IO.Path.Combine(folder, ltype);
            return folder;
        }
        private string GetUserTemplateFolder()
        {
            // Same mapping under the user library root. The folder is created if missing, so
            // listing and the save dialog can use it.
            string folder = System.IO.Path.Combine(FixedSettings.UserLibraryRoot, "LayerTemplates");
            string ltype;
            switch (LayerType)
            {
                case esriGeometryType.esriGeometryPoint:
                case esriGeometryType.esriGeometryMultipoint:
                    ltype = "Point";
                    break;
                case esriGeometryType.esriGeometryPolyline:
                    ltype = "Line";
                    break;
                case esriGeometryType.esriGeometryPolygon:
                    ltype = "Polygon";
                    break;
                default:
                    ltype = "Raster";
                    break;
            }
            folder = System.IO.Path.Combine(folder, ltype);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }
        private void ListTemplates()
        {
            ListViewItem item;
            LayerTemplate template;
            DirectoryInfo systemDir, userDir, selectedDir;

            // Lists the *.xml templates from the system folder, then the user folder, then the
            // current template's folder when that is neither of the two. A row is selected when
            // its path matches the current template, compared case-insensitively. Any exception
            // ends the listing silently, and EndUpdate still runs.
            selectedDir = null;
            string curTemplate = "";
            string curTemplateFolder = "";
            systemDir = new DirectoryInfo(GetTemplateFolder());
            userDir = new DirectoryInfo(GetUserTemplateFolder());
            if (_layerSettings != null)
            {
                curTemplate = Library.GetFullPath(_layerSettings.Template).ToLower();
                curTemplateFolder = System.IO.Path.GetDirectoryName(Library.GetFullPath(_layerSettings.Template));
                selectedDir = new DirectoryInfo(curTemplateFolder);
            }
            lstTemplates.Items.Clear();
            lstTemplates.BeginUpdate();
            try
            {
                foreach (FileInfo file in systemDir.GetFiles("*.xml"))
                {
                    template = LayerTemplate.LoadFromFile(file.FullName);
                    if (template != null)
                    {
                        // The row text is the name, the second subitem the description and the
                        // third the full file path, which lstTemplates_SelectedIndexChanged
                        // stores.
                        item = lstTemplates.Items.Add(template.Name);
                        item.SubItems.Add(template.Description);
                        item.SubItems.Add(file.FullName);
                        item.Tag = template;
                        if (file.FullName.ToLower() == curTemplate)
                        {
                            item.Selected = true;
                        }
                    }
                }
                foreach (FileInfo file in userDir.GetFiles("*.xml"))
                {
                    template = LayerTemplate.LoadFromFile(file.FullName);
                    if (template != null)
                    {
                        item = lstTemplates.Items.Add(template.Name);
                        item.SubItems.Add(template.Description);
                        item.SubItems.Add(file.FullName);
                        item.Tag = template;
                        if (file.FullName.ToLower() == curTemplate)
                        {
                            item.Selected = true;
                        }
                    }
                }
                if (selectedDir != null)
                {
                    string s1 = systemDir.FullName.ToLower();
                    string u1 = userDir.FullName.ToLower();
                    string cur1 = selectedDir.FullName.ToLower();
                    // The folders are compared lower-cased so the system or user folder is not
                    // listed a second time.
                    if (cur1 != s1 && cur1 != u1)
                    {
                        foreach (FileInfo file in selectedDir.GetFiles("*.xml"))
                        {
                            template = LayerTemplate.LoadFromFile(file.FullName);
                            if (template != null)
                            {
                                item = lstTemplates.Items.Add(template.Name);
                                item.SubItems.Add(template.Description);
                                item.SubItems.Add(file.FullName);
                                item.Tag = template;
                                if (file.FullName.ToLower() == curTemplate)
                                {
                                    item.Selected = true;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            lstTemplates.EndUpdate();
        }
        private void lstTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Customize needs exactly one row selected. The stored template is the file path from
            // the row's third subitem. ValueChanged runs outside the guard, so any selection
            // change enables Apply.
            this.btnCustomizeTemplate.Enabled = lstTemplates.SelectedItems.Count == 1;
            if (!this._ignoreControls && lstTemplates.SelectedItems.Count == 1)
            {
                this._layerSettings.Template = lstTemplates.SelectedItems[0].SubItems[2].Text;
            }
            this.ValueChanged();
        }
        private void lstTemplates_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Only the first column is drawn by hand: the template thumbnail, then for a selected
            // row a highlight band and a check icon drawn over it, and the name starting 48 pixels
            // in, past the 48 pixel images. The highlight uses system colors only while the list
            // has focus. Other columns use default drawing.
            if (e.ColumnIndex == 0)
            {
                LayerTemplate template;
                Rectangle bounds = e.SubItem.Bounds;
                Graphics g = e.Graphics;
                Color fgColor;
                template = ((LayerTemplate)((e.Item).Tag));
                g.DrawImageUnscaled(template.Thumbnail, bounds.X, bounds.Y);
                if (e.Item.Selected)
                {
                    Color bgcolor;
                    if (lstTemplates.Focused)
                    {
                        bgcolor = Color.FromKnownColor(KnownColor.Highlight);
                        fgColor = Color.FromKnownColor(KnownColor.HighlightText);
                    }
                    else
                    {
                        bgcolor = Color.FromKnownColor(KnownColor.Control);
                        fgColor = e.SubItem.ForeColor;
                    }
                    Rectangle r2 = new Rectangle(bounds.X + 2, bounds.Y, bounds.Width - 4, bounds.Height);
                    g.FillRectangle(new SolidBrush(bgcolor), r2);
                    g.DrawImageUnscaled(ZalroFen.MxExtension.Properties.Resources.Check_16, bounds.X + 2, bounds.Y + 2);
                }
                else
                {
                    fgColor = e.SubItem.ForeColor;
                }
                RectangleF r = new RectangleF(bounds.X + 48, bounds.Y, bounds.Width - 48, bounds.Height);
                StringFormat fmt = StringFormat.GenericDefault;
                fmt.Alignment = StringAlignment.Near;
                fmt.LineAlignment = StringAlignment.Center;
                fmt.FormatFlags = 0;
                g.DrawString(e.SubItem.Text, e.SubItem.Font, new SolidBrush(fgColor), r, fmt);
            }
            else
            {
                e.DrawDefault = true;
            }
        }
        private void lstTemplates_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            // Paints only the background; row content comes from lstTemplates_DrawSubItem.
            e.DrawBackground();
        }
        private void btnCustomizeTemplate_Click(object sender, EventArgs e)
        {
            // Replaces the working copy with a clone of the selected template's settings. It keeps
            // the current layer's export flag, ID, layer and priority, then reloads every control
            // through ShowLayer.
            LayerTemplate template = (LayerTemplate)lstTemplates.SelectedItems[0].Tag;
            ExportLayer settings = template.Settings.Clone();
            settings.Export = _layerSettings.Export;
            settings.ID = _layerSettings.ID;
            settings.Layer = _layerSettings.Layer;
            settings.Priority = _layerSettings.Priority;
            _layerSettings = settings;
            ShowLayer(this._layerSettings);

        }
        private void browseNewTemplateFolder()
        {

        }

        //Control methods
        protected override void OnLoad(EventArgs e)
        {
            // Creates the controls on both tab pages up front, so the Sides page exists even
            // though only the Top page is selected.
            tabSides.CreateControl();
            tabTop.CreateControl();
            // Layer must be set before this runs.
            this.Text = "3D Layer Settings - " + _layer.Name;
            // Listing templates and fields selects items; the guard keeps those selections from
            // being written into the settings.
            _ignoreControls = true;
            ListTemplates();
            ListFields();
            _ignoreControls = false;
            if (_layerSettings != null)
            {
                // Settings supplied by the caller are cloned, so the caller's object changes only
                // through what Apply hands back.
                _layerSettings = _layerSettings.Clone();
            }
            else
            {
                ZalroFenExtension ext = ZalroFenExtension.GetInstance(this._app);
                if (ext != null && ext.Scene != null)
                {
                    // When the scene has no entry for this layer, a second call creates one. It is
                    // marked for export and flagged as new, so OnClosed can remove it if nothing
                    // is applied.
                    _layerSettings = ext.Scene.GetExportLayer(_layer, false);
                    if (_layerSettings == null)
                    {
                        _layerSettings = ext.Scene.GetExportLayer(_layer, true);
                        _layerSettings.Export = true;
                        _newLayerSettings = true;
                    }
                    // The dialog edits a clone, not the scene's object.
                    _layerSettings = _layerSettings.Clone();
                }
            }
            if (_layerSettings != null)
            {
                ShowLayer(_layerSettings);
                // A layer without a model field takes the first string field that ListFields
                // selected.
                if (String.IsNullOrEmpty(_layerSettings.ModelField) && cboModelAttribute.SelectedIndex >= 0)
                {
                    _layerSettings.ModelField = (string)ComboItem.GetSelectedValue(cboModelAttribute);
                }
            }
            // The Load event is raised only after the controls hold the layer's values.
            base.OnLoad(e);
        }
        protected override void OnClosed(EventArgs e)
        {
            // A scene entry created in OnLoad is removed again by setting it to null, unless Apply
            // cleared the flag.
            if (_newLayerSettings)
            {
                ZalroFenExtension ext = ZalroFenExtension.GetInstance(this._app);
                if (ext != null && ext.Scene != null)
                {
                    ext.Scene.SetExportLayer(this._layer, null);
                }
            }
            base.OnClosed(e);
        }
        private void btnApply_Click(object sender, EventArgs e)
        {
            // Keeps the dialog open. After applying, the close button reads "Close" again until
            // the next edit.
            if (ValidateSettings())
            {
                Apply();
                btnApply.Enabled = false;
                btnCancel.Text = "Close";
            }
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form. A failed validation keeps it open.
            if (ValidateSettings())
            {
                Apply();
                DialogResult = DialogResult.OK;
            }
        }
        private void btnSaveTemplate_Click(object sender, EventArgs e)
        {
            // Apply runs before the file dialog, so the layer counts as applied even if saving is
            // cancelled. The saved template is built from a cleaned clone, which leaves the
            // working copy untouched.
            Apply();
            string folder = GetUserTemplateFolder();
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            dialog.InitialDirectory = folder;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                ExportLayer settings = _layerSettings.Clone();
                settings.Clean();
                LayerTemplate template = new LayerTemplate(settings, "");
                template.Save(dialog.FileName);
            }
        }

        private void chkBoxCentroidPoly_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling the centroid option reloads the whole layer view. ShowLayer sets this
            // checkbox to the value just stored, so it doesn't re-enter this handler. Afterwards
            // the model field gets a default and the shown settings are refreshed.
            if (_layerSettings != null)
            {
                _layerSettings.UseCentroidOfPoly = chkBoxCentroidPoly.Checked;
                ShowLayer(_layerSettings);

                if (String.IsNullOrEmpty(_layerSettings.ModelField) && cboModelAttribute.SelectedIndex >= 0)
                {
                    _layerSettings.ModelField = (string)ComboItem.GetSelectedValue(cboModelAttribute);
                }
            }
            ShowSelectedSettings();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Opens the help topic given by _HelpTopic.
            ZalroFen.HelpServer.HelpServer.DisplayTopic(this._HelpTopic);
        }

        private void btnBrowseTemplate_Click(object sender, EventArgs e)
        {
            // Adds the templates found in a chosen folder. Only files that load with settings are
            // listed, and the one matching the current template is selected. A message appears
            // when none are found. Exceptions are swallowed, and Apply is enabled after any
            // confirmed folder choice.
            FolderBrowserDialog wnd = new FolderBrowserDialog();
            wnd.Description = "Browse for more Folders containing Templates...";
            if (wnd.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    DirectoryInfo source = new DirectoryInfo(wnd.SelectedPath);
                    LayerTemplate template;
                    ListViewItem item;
                    string cur = "";
                    if (_layerSettings != null)
                    {
                        cur = Library.GetFullPath(_layerSettings.Template).ToLower();
                    }
                    this.lstTemplates.BeginUpdate();
                    int count = 0;
                    foreach (FileInfo file in source.GetFiles("*.xml"))
                    {
                        template = LayerTemplate.LoadFromFile(file.FullName);
                        if (template != null && template.Settings != null)
                        {
                            item = lstTemplates.Items.Add(template.Name);
                            item.SubItems.Add(template.Description);
                            item.SubItems.Add(file.FullName);
                            item.Tag = template;
                            if (file.FullName.ToLower() == cur)
                            {
                                item.Selected = true;
                            }
                            count++;
                        }
                    }
                    this.lstTemplates.EndUpdate();
                    if (count == 0)
                    {
                        MessageBox.Show("Sorry, there were no template files found within the selected folder");
                    }
                }
                catch
                {
                }
                ValueChanged();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the component container that holds the tooltip and the image list, then the
            // form itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and connects each one to its handler. It also sets the
        /// starting states the rest of the code relies on: the top and side tabs and the model
        /// panel start hidden and disabled, and Single, Value-based and Random start disabled until
        /// ShowLayer enables them for feature layers. Both image sizes start at 512. The numeric
        /// ranges are set here too, and values outside them make assignment throw.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayerSettingsWindow));
            this.tabFeatures = new System.Windows.Forms.TabControl();
            this.tabTop = new System.Windows.Forms.TabPage();
            this.grpTopShape = new System.Windows.Forms.GroupBox();
            this.chkSharedTopSettings = new System.Windows.Forms.CheckBox();
            this.grpTopType = new System.Windows.Forms.GroupBox();
            this.rdoTopNone = new System.Windows.Forms.RadioButton();
            this.rdoTopConform = new System.Windows.Forms.RadioButton();
            this.rdoTopFlat = new System.Windows.Forms.RadioButton();
            this.grpTopWidth = new System.Windows.Forms.GroupBox();
            this.cboTopWidthField = new System.Windows.Forms.ComboBox();
            this.rdoTopWidthField = new System.Windows.Forms.RadioButton();
            this.udTopWidth = new System.Windows.Forms.NumericUpDown();
            this.rdoTopWidthManual = new System.Windows.Forms.RadioButton();
            this.grpTopExtrude = new System.Windows.Forms.GroupBox();
            this.cboTopHeightField = new System.Windows.Forms.ComboBox();
            this.rdoTopHeightField = new System.Windows.Forms.RadioButton();
            this.udTopHeight = new System.Windows.Forms.NumericUpDown();
            this.rdoTopHeightManual = new System.Windows.Forms.RadioButton();
            this.grpTopMaterial = new System.Windows.Forms.GroupBox();
            this.grpTopTextureChoice = new System.Windows.Forms.GroupBox();
            this.txtTopTextureFile = new System.Windows.Forms.TextBox();
            this.btnTopBrowseTexLib = new System.Windows.Forms.Button();
            this.rdoTopTex = new System.Windows.Forms.RadioButton();
            this.rdoTopColor = new System.Windows.Forms.RadioButton();
            this.cboTopColor = new ZalroFen.MxExtension.ColorComboBox();
            this.grpTopTexPreview = new System.Windows.Forms.GroupBox();
            this.btnTopTexDetails = new System.Windows.Forms.Button();
            this.pctTopTexPreview = new System.Windows.Forms.PictureBox();
            this.tabSides = new System.Windows.Forms.TabPage();
            this.grpSideShape = new System.Windows.Forms.GroupBox();
            this.chkSharedSideSettings = new System.Windows.Forms.CheckBox();
            this.grpSideType = new System.Windows.Forms.GroupBox();
            this.rdoSideJoin = new System.Windows.Forms.RadioButton();
            this.rdoSideNone = new System.Windows.Forms.RadioButton();
            this.rdoSideConform = new System.Windows.Forms.RadioButton();
            this.rdoSideFlat = new System.Windows.Forms.RadioButton();
            this.grpSideWidth = new System.Windows.Forms.GroupBox();
            this.cboSideWidthField = new System.Windows.Forms.ComboBox();
            this.rdoSideWidthField = new System.Windows.Forms.RadioButton();
            this.udSideWidth = new System.Windows.Forms.NumericUpDown();
            this.rdoSideWidthManual = new System.Windows.Forms.RadioButton();
            this.grpSideExtrude = new System.Windows.Forms.GroupBox();
            this.cboSideHeightField = new System.Windows.Forms.ComboBox();
            this.rdoSideHeightField = new System.Windows.Forms.RadioButton();
            this.udSideHeight = new System.Windows.Forms.NumericUpDown();
            this.rdoSideHeightManual = new System.Windows.Forms.RadioButton();
            this.grpSideMaterial = new System.Windows.Forms.GroupBox();
            this.grpSideTextureChoice = new System.Windows.Forms.GroupBox();
            this.txtSideTextureFile = new System.Windows.Forms.TextBox();
            this.btnSideBrowseTexLib = new System.Windows.Forms.Button();
            this.rdoSideTex = new System.Windows.Forms.RadioButton();
            this.rdoSideColor = new System.Windows.Forms.RadioButton();
            this.cboSideColor = new ZalroFen.MxExtension.ColorComboBox();
            this.grpSideTexPreview = new System.Windows.Forms.GroupBox();
            this.btnSideTexDetails = new System.Windows.Forms.Button();
            this.pctSideTexPreview = new System.Windows.Forms.PictureBox();
            this.ToolTips = new System.Windows.Forms.ToolTip(this.components);
            this.btnBrowseModelFile = new System.Windows.Forms.Button();
            this.btnNewRandomChoice = new System.Windows.Forms.Button();
            this.btnDeleteRandomChoice = new System.Windows.Forms.Button();
            this.btnDeleteFieldMapItem = new System.Windows.Forms.Button();
            this.btnNewFieldMapItem = new System.Windows.Forms.Button();
            this.btnAddAllFieldMapItems = new System.Windows.Forms.Button();
            this.btnCustomizeTemplate = new System.Windows.Forms.Button();
            this.btnBrowseTemplate = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlModels = new System.Windows.Forms.Panel();
            this.grpModel = new System.Windows.Forms.GroupBox();
            this.grpModelPreview = new System.Windows.Forms.GroupBox();
            this.pctModelPreview = new System.Windows.Forms.PictureBox();
            this.grpChooseModel = new System.Windows.Forms.GroupBox();
            this.txtModelFileName = new System.Windows.Forms.TextBox();
            this.grpModelOptions = new System.Windows.Forms.GroupBox();
            this.grpModelOffset = new System.Windows.Forms.GroupBox();
            this.cboModelOffsetField = new System.Windows.Forms.ComboBox();
            this.rdoModelOffsetField = new System.Windows.Forms.RadioButton();
            this.rdoModelOffsetManual = new System.Windows.Forms.RadioButton();
            this.udModelOffset = new System.Windows.Forms.NumericUpDown();
            this.chkSharedModelSettings = new System.Windows.Forms.CheckBox();
            this.grpModelOrient = new System.Windows.Forms.GroupBox();
            this.cboModelOrientField = new System.Windows.Forms.ComboBox();
            this.rdoModelOrientField = new System.Windows.Forms.RadioButton();
            this.rdoModelOrientManual = new System.Windows.Forms.RadioButton();
            this.udModelOrient = new System.Windows.Forms.NumericUpDown();
            this.grpModelScale = new System.Windows.Forms.GroupBox();
            this.cboModelScaleField = new System.Windows.Forms.ComboBox();
            this.rdoModelScaleField = new System.Windows.Forms.RadioButton();
            this.rdoModelScaleManual = new System.Windows.Forms.RadioButton();
            this.udModelScale = new System.Windows.Forms.NumericUpDown();
            this.grpImageSize = new System.Windows.Forms.GroupBox();
            this.pnlImageSizeManual = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.chkLayerRatio = new System.Windows.Forms.CheckBox();
            this.udImageWidth = new System.Windows.Forms.NumericUpDown();
            this.udImageHeight = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.rdoImageSizeManual = new System.Windows.Forms.RadioButton();
            this.rdoImageSizeRaster = new System.Windows.Forms.RadioButton();
            this.rdoRasterScreenshot = new System.Windows.Forms.RadioButton();
            this.rdoRasterCopySource = new System.Windows.Forms.RadioButton();
            this.rdoRasterDirectRef = new System.Windows.Forms.RadioButton();
            this.lblLayerType = new System.Windows.Forms.Label();
            this.lstRandomChoices = new System.Windows.Forms.ListView();
            this.colRandomChoiceName = new System.Windows.Forms.ColumnHeader();
            this.cboFieldMapField = new System.Windows.Forms.ComboBox();
            this.lstFieldMapValues = new System.Windows.Forms.ListView();
            this.colValue = new System.Windows.Forms.ColumnHeader();
            this.btnApply = new System.Windows.Forms.Button();
            this.grpRandomChoices = new System.Windows.Forms.GroupBox();
            this.grpFieldMap = new System.Windows.Forms.GroupBox();
            this.grpSubMethod = new System.Windows.Forms.GroupBox();
            this.chkBoxCentroidPoly = new System.Windows.Forms.CheckBox();
            this.rdoSubTemplate = new ZalroFen.MxExtension.OutlineRadioButton();
            this.rdoSubModelAttribute = new ZalroFen.MxExtension.OutlineRadioButton();
            this.rdoSubImage = new ZalroFen.MxExtension.OutlineRadioButton();
            this.rdoSubRandom = new ZalroFen.MxExtension.OutlineRadioButton();
            this.rdoSubSingle = new ZalroFen.MxExtension.OutlineRadioButton();
            this.rdoSubValue = new ZalroFen.MxExtension.OutlineRadioButton();
            this.grpRaster = new System.Windows.Forms.GroupBox();
            this.grpModelAttribute = new System.Windows.Forms.GroupBox();
            this.lstModelFieldValues = new System.Windows.Forms.ListView();
            this.colModelFieldValue = new System.Windows.Forms.ColumnHeader();
            this.label2 = new System.Windows.Forms.Label();
            this.cboModelAttribute = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.grpTemplate = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lstTemplates = new System.Windows.Forms.ListView();
            this.colTemplateName = new System.Windows.Forms.ColumnHeader();
            this.colTemplateDescription = new System.Windows.Forms.ColumnHeader();
            this.TemplateImageList = new System.Windows.Forms.ImageList(this.components);
            this.btnSaveTemplate = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tabFeatures.SuspendLayout();
            this.tabTop.SuspendLayout();
            this.grpTopShape.SuspendLayout();
            this.grpTopType.SuspendLayout();
            this.grpTopWidth.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udTopWidth)).BeginInit();
            this.grpTopExtrude.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udTopHeight)).BeginInit();
            this.grpTopMaterial.SuspendLayout();
            this.grpTopTextureChoice.SuspendLayout();
            this.grpTopTexPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctTopTexPreview)).BeginInit();
            this.tabSides.SuspendLayout();
            this.grpSideShape.SuspendLayout();
            this.grpSideType.SuspendLayout();
            this.grpSideWidth.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udSideWidth)).BeginInit();
            this.grpSideExtrude.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udSideHeight)).BeginInit();
            this.grpSideMaterial.SuspendLayout();
            this.grpSideTextureChoice.SuspendLayout();
            this.grpSideTexPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctSideTexPreview)).BeginInit();
            this.pnlModels.SuspendLayout();
            this.grpModel.SuspendLayout();
            this.grpModelPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctModelPreview)).BeginInit();
            this.grpChooseModel.SuspendLayout();
            this.grpModelOptions.SuspendLayout();
            this.grpModelOffset.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udModelOffset)).BeginInit();
            this.grpModelOrient.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udModelOrient)).BeginInit();
            this.grpModelScale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udModelScale)).BeginInit();
            this.grpImageSize.SuspendLayout();
            this.pnlImageSizeManual.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udImageWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udImageHeight)).BeginInit();
            this.grpRandomChoices.SuspendLayout();
            this.grpFieldMap.SuspendLayout();
            this.grpSubMethod.SuspendLayout();
            this.grpRaster.SuspendLayout();
            this.grpModelAttribute.SuspendLayout();
            this.grpTemplate.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabFeatures
            // 
            this.tabFeatures.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tabFeatures.Controls.Add(this.tabTop);
            this.tabFeatures.Controls.Add(this.tabSides);
            this.tabFeatures.Enabled = false;
            this.tabFeatures.Location = new System.Drawing.Point(342, 0);
            this.tabFeatures.Name = "tabFeatures";
            this.tabFeatures.SelectedIndex = 0;
            this.tabFeatures.Size = new System.Drawing.Size(375, 415);
            this.tabFeatures.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabFeatures.TabIndex = 0;
            this.tabFeatures.Visible = false;
            // 
            // tabTop
            // 
            this.tabTop.Controls.Add(this.grpTopShape);
            this.tabTop.Controls.Add(this.grpTopMaterial);
            this.tabTop.Location = new System.Drawing.Point(4, 22);
            this.tabTop.Name = "tabTop";
            this.tabTop.Padding = new System.Windows.Forms.Padding(3);
            this.tabTop.Size = new System.Drawing.Size(367, 389);
            this.tabTop.TabIndex = 0;
            this.tabTop.Text = "Top";
            this.tabTop.UseVisualStyleBackColor = true;
            // 
            // grpTopShape
            // 
            this.grpTopShape.Controls.Add(this.chkSharedTopSettings);
            this.grpTopShape.Controls.Add(this.grpTopType);
            this.grpTopShape.Controls.Add(this.grpTopWidth);
            this.grpTopShape.Controls.Add(this.grpTopExtrude);
            this.grpTopShape.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTopShape.Location = new System.Drawing.Point(192, 4);
            this.grpTopShape.Name = "grpTopShape";
            this.grpTopShape.Size = new System.Drawing.Size(172, 380);
            this.grpTopShape.TabIndex = 15;
            this.grpTopShape.TabStop = false;
            this.grpTopShape.Text = "Shape";
            // 
            // chkSharedTopSettings
            // 
            this.chkSharedTopSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSharedTopSettings.Location = new System.Drawing.Point(4, 16);
            this.chkSharedTopSettings.Name = "chkSharedTopSettings";
            this.chkSharedTopSettings.Size = new System.Drawing.Size(164, 24);
            this.chkSharedTopSettings.TabIndex = 13;
            this.chkSharedTopSettings.Text = "Same for all models";
            this.chkSharedTopSettings.UseVisualStyleBackColor = true;
            this.chkSharedTopSettings.CheckedChanged += new System.EventHandler(this.chkSharedTopSettings_CheckedChanged);
            // 
            // grpTopType
            // 
            this.grpTopType.Controls.Add(this.rdoTopNone);
            this.grpTopType.Controls.Add(this.rdoTopConform);
            this.grpTopType.Controls.Add(this.rdoTopFlat);
            this.grpTopType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTopType.Location = new System.Drawing.Point(4, 44);
            this.grpTopType.Name = "grpTopType";
            this.grpTopType.Size = new System.Drawing.Size(160, 88);
            this.grpTopType.TabIndex = 3;
            this.grpTopType.TabStop = false;
            this.grpTopType.Text = "Top Type";
            // 
            // rdoTopNone
            // 
            this.rdoTopNone.AutoSize = true;
            this.rdoTopNone.Location = new System.Drawing.Point(12, 68);
            this.rdoTopNone.Name = "rdoTopNone";
            this.rdoTopNone.Size = new System.Drawing.Size(57, 17);
            this.rdoTopNone.TabIndex = 2;
            this.rdoTopNone.TabStop = true;
            this.rdoTopNone.Text = "No top";
            this.rdoTopNone.UseVisualStyleBackColor = true;
            this.rdoTopNone.CheckedChanged += new System.EventHandler(this.rdoTopNone_CheckedChanged);
            // 
            // rdoTopConform
            // 
            this.rdoTopConform.AutoSize = true;
            this.rdoTopConform.Location = new System.Drawing.Point(12, 44);
            this.rdoTopConform.Name = "rdoTopConform";
            this.rdoTopConform.Size = new System.Drawing.Size(117, 17);
            this.rdoTopConform.TabIndex = 1;
            this.rdoTopConform.TabStop = true;
            this.rdoTopConform.Text = "Surface conforming";
            this.rdoTopConform.UseVisualStyleBackColor = true;
            this.rdoTopConform.CheckedChanged += new System.EventHandler(this.rdoTopConform_CheckedChanged);
            // 
            // rdoTopFlat
            // 
            this.rdoTopFlat.AutoSize = true;
            this.rdoTopFlat.Location = new System.Drawing.Point(12, 20);
            this.rdoTopFlat.Name = "rdoTopFlat";
            this.rdoTopFlat.Size = new System.Drawing.Size(42, 17);
            this.rdoTopFlat.TabIndex = 0;
            this.rdoTopFlat.TabStop = true;
            this.rdoTopFlat.Text = "Flat";
            this.rdoTopFlat.UseVisualStyleBackColor = true;
            this.rdoTopFlat.CheckedChanged += new System.EventHandler(this.rdoTopFlat_CheckedChanged);
            // 
            // grpTopWidth
            // 
            this.grpTopWidth.Controls.Add(this.cboTopWidthField);
            this.grpTopWidth.Controls.Add(this.rdoTopWidthField);
            this.grpTopWidth.Controls.Add(this.udTopWidth);
            this.grpTopWidth.Controls.Add(this.rdoTopWidthManual);
            this.grpTopWidth.Enabled = false;
            this.grpTopWidth.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTopWidth.Location = new System.Drawing.Point(4, 268);
            this.grpTopWidth.Name = "grpTopWidth";
            this.grpTopWidth.Size = new System.Drawing.Size(160, 108);
            this.grpTopWidth.TabIndex = 12;
            this.grpTopWidth.TabStop = false;
            this.grpTopWidth.Text = "Width";
            // 
            // cboTopWidthField
            // 
            this.cboTopWidthField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTopWidthField.Enabled = false;
            this.cboTopWidthField.FormattingEnabled = true;
            this.cboTopWidthField.Location = new System.Drawing.Point(32, 80);
            this.cboTopWidthField.Name = "cboTopWidthField";
            this.cboTopWidthField.Size = new System.Drawing.Size(121, 21);
            this.cboTopWidthField.TabIndex = 4;
            this.cboTopWidthField.SelectedIndexChanged += new System.EventHandler(this.cboTopWidthField_SelectedIndexChanged);
            // 
            // rdoTopWidthField
            // 
            this.rdoTopWidthField.AutoSize = true;
            this.rdoTopWidthField.Location = new System.Drawing.Point(12, 60);
            this.rdoTopWidthField.Name = "rdoTopWidthField";
            this.rdoTopWidthField.Size = new System.Drawing.Size(95, 17);
            this.rdoTopWidthField.TabIndex = 3;
            this.rdoTopWidthField.TabStop = true;
            this.rdoTopWidthField.Text = "Use field value";
            this.rdoTopWidthField.UseVisualStyleBackColor = true;
            this.rdoTopWidthField.CheckedChanged += new System.EventHandler(this.rdoTopWidthField_CheckedChanged);
            // 
            // udTopWidth
            // 
            this.udTopWidth.DecimalPlaces = 2;
            this.udTopWidth.Enabled = false;
            this.udTopWidth.Location = new System.Drawing.Point(32, 36);
            this.udTopWidth.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.udTopWidth.Name = "udTopWidth";
            this.udTopWidth.Size = new System.Drawing.Size(120, 20);
            this.udTopWidth.TabIndex = 2;
            this.udTopWidth.ValueChanged += new System.EventHandler(this.udTopWidth_ValueChanged);
            // 
            // rdoTopWidthManual
            // 
            this.rdoTopWidthManual.AutoSize = true;
            this.rdoTopWidthManual.Location = new System.Drawing.Point(12, 16);
            this.rdoTopWidthManual.Name = "rdoTopWidthManual";
            this.rdoTopWidthManual.Size = new System.Drawing.Size(94, 17);
            this.rdoTopWidthManual.TabIndex = 1;
            this.rdoTopWidthManual.TabStop = true;
            this.rdoTopWidthManual.Text = "Enter manually";
            this.rdoTopWidthManual.UseVisualStyleBackColor = true;
            this.rdoTopWidthManual.CheckedChanged += new System.EventHandler(this.rdoTopWidthManual_CheckedChanged);
            // 
            // grpTopExtrude
            // 
            this.grpTopExtrude.Controls.Add(this.cboTopHeightField);
            this.grpTopExtrude.Controls.Add(this.rdoTopHeightField);
            this.grpTopExtrude.Controls.Add(this.udTopHeight);
            this.grpTopExtrude.Controls.Add(this.rdoTopHeightManual);
            this.grpTopExtrude.Enabled = false;
            this.grpTopExtrude.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTopExtrude.Location = new System.Drawing.Point(4, 160);
            this.grpTopExtrude.Name = "grpTopExtrude";
            this.grpTopExtrude.Size = new System.Drawing.Size(160, 108);
            this.grpTopExtrude.TabIndex = 4;
            this.grpTopExtrude.TabStop = false;
            this.grpTopExtrude.Text = "Extrusion Height";
            // 
            // cboTopHeightField
            // 
            this.cboTopHeightField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTopHeightField.Enabled = false;
            this.cboTopHeightField.FormattingEnabled = true;
            this.cboTopHeightField.Location = new System.Drawing.Point(32, 80);
            this.cboTopHeightField.Name = "cboTopHeightField";
            this.cboTopHeightField.Size = new System.Drawing.Size(121, 21);
            this.cboTopHeightField.TabIndex = 4;
            this.cboTopHeightField.SelectedIndexChanged += new System.EventHandler(this.cboTopHeightField_SelectedIndexChanged);
            // 
            // rdoTopHeightField
            // 
            this.rdoTopHeightField.AutoSize = true;
            this.rdoTopHeightField.Location = new System.Drawing.Point(12, 60);
            this.rdoTopHeightField.Name = "rdoTopHeightField";
            this.rdoTopHeightField.Size = new System.Drawing.Size(95, 17);
            this.rdoTopHeightField.TabIndex = 3;
            this.rdoTopHeightField.TabStop = true;
            this.rdoTopHeightField.Text = "Use field value";
            this.rdoTopHeightField.UseVisualStyleBackColor = true;
            this.rdoTopHeightField.CheckedChanged += new System.EventHandler(this.rdoTopHeightField_CheckedChanged);
            // 
            // udTopHeight
            // 
            this.udTopHeight.DecimalPlaces = 2;
            this.udTopHeight.Enabled = false;
            this.udTopHeight.Location = new System.Drawing.Point(32, 36);
            this.udTopHeight.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.udTopHeight.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this.udTopHeight.Name = "udTopHeight";
            this.udTopHeight.Size = new System.Drawing.Size(120, 20);
            this.udTopHeight.TabIndex = 2;
            this.udTopHeight.ValueChanged += new System.EventHandler(this.udTopHeight_ValueChanged);
            // 
            // rdoTopHeightManual
            // 
            this.rdoTopHeightManual.AutoSize = true;
            this.rdoTopHeightManual.Location = new System.Drawing.Point(12, 16);
            this.rdoTopHeightManual.Name = "rdoTopHeightManual";
            this.rdoTopHeightManual.Size = new System.Drawing.Size(94, 17);
            this.rdoTopHeightManual.TabIndex = 1;
            this.rdoTopHeightManual.TabStop = true;
            this.rdoTopHeightManual.Text = "Enter manually";
            this.rdoTopHeightManual.UseVisualStyleBackColor = true;
            this.rdoTopHeightManual.CheckedChanged += new System.EventHandler(this.rdoTopHeightManual_CheckedChanged);
            // 
            // grpTopMaterial
            // 
            this.grpTopMaterial.Controls.Add(this.grpTopTextureChoice);
            this.grpTopMaterial.Controls.Add(this.grpTopTexPreview);
            this.grpTopMaterial.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTopMaterial.Location = new System.Drawing.Point(0, 4);
            this.grpTopMaterial.Name = "grpTopMaterial";
            this.grpTopMaterial.Size = new System.Drawing.Size(192, 380);
            this.grpTopMaterial.TabIndex = 14;
            this.grpTopMaterial.TabStop = false;
            this.grpTopMaterial.Text = "Material";
            // 
            // grpTopTextureChoice
            // 
            this.grpTopTextureChoice.Controls.Add(this.txtTopTextureFile);
            this.grpTopTextureChoice.Controls.Add(this.btnTopBrowseTexLib);
            this.grpTopTextureChoice.Controls.Add(this.rdoTopTex);
            this.grpTopTextureChoice.Controls.Add(this.rdoTopColor);
            this.grpTopTextureChoice.Controls.Add(this.cboTopColor);
            this.grpTopTextureChoice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTopTextureChoice.Location = new System.Drawing.Point(4, 20);
            this.grpTopTextureChoice.Name = "grpTopTextureChoice";
            this.grpTopTextureChoice.Size = new System.Drawing.Size(184, 112);
            this.grpTopTextureChoice.TabIndex = 0;
            this.grpTopTextureChoice.TabStop = false;
            this.grpTopTextureChoice.Text = "Choose Color or Texture";
            // 
            // txtTopTextureFile
            // 
            this.txtTopTextureFile.Location = new System.Drawing.Point(20, 80);
            this.txtTopTextureFile.Name = "txtTopTextureFile";
            this.txtTopTextureFile.ReadOnly = true;
            this.txtTopTextureFile.Size = new System.Drawing.Size(128, 20);
            this.txtTopTextureFile.TabIndex = 5;
            // 
            // btnTopBrowseTexLib
            // 
            this.btnTopBrowseTexLib.Enabled = false;
            this.btnTopBrowseTexLib.Image = global::ZalroFen.MxExtension.Properties.Resources.Load_16;
            this.btnTopBrowseTexLib.Location = new System.Drawing.Point(152, 76);
            this.btnTopBrowseTexLib.Name = "btnTopBrowseTexLib";
            this.btnTopBrowseTexLib.Size = new System.Drawing.Size(28, 28);
            this.btnTopBrowseTexLib.TabIndex = 3;
            this.ToolTips.SetToolTip(this.btnTopBrowseTexLib, "Browse for a texture");
            this.btnTopBrowseTexLib.UseVisualStyleBackColor = true;
            this.btnTopBrowseTexLib.Click += new System.EventHandler(this.btnTopBrowseTexLib_Click);
            // 
            // rdoTopTex
            // 
            this.rdoTopTex.AutoSize = true;
            this.rdoTopTex.Location = new System.Drawing.Point(4, 60);
            this.rdoTopTex.Name = "rdoTopTex";
            this.rdoTopTex.Size = new System.Drawing.Size(105, 17);
            this.rdoTopTex.TabIndex = 2;
            this.rdoTopTex.TabStop = true;
            this.rdoTopTex.Text = "Choose a texture";
            this.rdoTopTex.UseVisualStyleBackColor = true;
            this.rdoTopTex.CheckedChanged += new System.EventHandler(this.rdoTopTex_CheckedChanged);
            // 
            // rdoTopColor
            // 
            this.rdoTopColor.AutoSize = true;
            this.rdoTopColor.Location = new System.Drawing.Point(4, 16);
            this.rdoTopColor.Name = "rdoTopColor";
            this.rdoTopColor.Size = new System.Drawing.Size(96, 17);
            this.rdoTopColor.TabIndex = 0;
            this.rdoTopColor.TabStop = true;
            this.rdoTopColor.Text = "Choose a color";
            this.rdoTopColor.UseVisualStyleBackColor = true;
            this.rdoTopColor.CheckedChanged += new System.EventHandler(this.rdoTopColor_CheckedChanged);
            // 
            // cboTopColor
            // 
            this.cboTopColor.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cboTopColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTopColor.Enabled = false;
            this.cboTopColor.ForeColor = System.Drawing.Color.Black;
            this.cboTopColor.FormattingEnabled = true;
            this.cboTopColor.Items.AddRange(new object[] {
            "Custom...",
            "Custom...",
            "Custom...",
            "Custom..."});
            this.cboTopColor.Location = new System.Drawing.Point(20, 36);
            this.cboTopColor.Name = "cboTopColor";
            this.cboTopColor.SelectedColor = System.Drawing.Color.White;
            this.cboTopColor.Size = new System.Drawing.Size(148, 21);
            this.cboTopColor.TabIndex = 1;
            this.cboTopColor.SelectedIndexChanged += new System.EventHandler(this.cboTopColor_SelectedIndexChanged);
            // 
            // grpTopTexPreview
            // 
            this.grpTopTexPreview.Controls.Add(this.btnTopTexDetails);
            this.grpTopTexPreview.Controls.Add(this.pctTopTexPreview);
            this.grpTopTexPreview.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTopTexPreview.Location = new System.Drawing.Point(4, 140);
            this.grpTopTexPreview.Name = "grpTopTexPreview";
            this.grpTopTexPreview.Size = new System.Drawing.Size(184, 156);
            this.grpTopTexPreview.TabIndex = 1;
            this.grpTopTexPreview.TabStop = false;
            this.grpTopTexPreview.Text = "Preview";
            // 
            // btnTopTexDetails
            // 
            this.btnTopTexDetails.Enabled = false;
            this.btnTopTexDetails.Image = global::ZalroFen.MxExtension.Properties.Resources.Properties_16;
            this.btnTopTexDetails.Location = new System.Drawing.Point(140, 20);
            this.btnTopTexDetails.Name = "btnTopTexDetails";
            this.btnTopTexDetails.Size = new System.Drawing.Size(28, 28);
            this.btnTopTexDetails.TabIndex = 0;
            this.ToolTips.SetToolTip(this.btnTopTexDetails, "Texture Properties");
            this.btnTopTexDetails.UseVisualStyleBackColor = true;
            this.btnTopTexDetails.Click += new System.EventHandler(this.btnTopTexDetails_Click);
            // 
            // pctTopTexPreview
            // 
            this.pctTopTexPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pctTopTexPreview.Location = new System.Drawing.Point(4, 20);
            this.pctTopTexPreview.Name = "pctTopTexPreview";
            this.pctTopTexPreview.Size = new System.Drawing.Size(130, 130);
            this.pctTopTexPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctTopTexPreview.TabIndex = 0;
            this.pctTopTexPreview.TabStop = false;
            // 
            // tabSides
            // 
            this.tabSides.Controls.Add(this.grpSideShape);
            this.tabSides.Controls.Add(this.grpSideMaterial);
            this.tabSides.Location = new System.Drawing.Point(4, 25);
            this.tabSides.Name = "tabSides";
            this.tabSides.Padding = new System.Windows.Forms.Padding(3);
            this.tabSides.Size = new System.Drawing.Size(364, 383);
            this.tabSides.TabIndex = 1;
            this.tabSides.Text = "Sides";
            this.tabSides.UseVisualStyleBackColor = true;
            // 
            // grpSideShape
            // 
            this.grpSideShape.Controls.Add(this.chkSharedSideSettings);
            this.grpSideShape.Controls.Add(this.grpSideType);
            this.grpSideShape.Controls.Add(this.grpSideWidth);
            this.grpSideShape.Controls.Add(this.grpSideExtrude);
            this.grpSideShape.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSideShape.Location = new System.Drawing.Point(192, 4);
            this.grpSideShape.Name = "grpSideShape";
            this.grpSideShape.Size = new System.Drawing.Size(168, 380);
            this.grpSideShape.TabIndex = 17;
            this.grpSideShape.TabStop = false;
            this.grpSideShape.Text = "Shape";
            // 
            // chkSharedSideSettings
            // 
            this.chkSharedSideSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSharedSideSettings.Location = new System.Drawing.Point(4, 16);
            this.chkSharedSideSettings.Name = "chkSharedSideSettings";
            this.chkSharedSideSettings.Size = new System.Drawing.Size(164, 24);
            this.chkSharedSideSettings.TabIndex = 15;
            this.chkSharedSideSettings.Text = "Same for all models";
            this.chkSharedSideSettings.UseVisualStyleBackColor = true;
            this.chkSharedSideSettings.CheckedChanged += new System.EventHandler(this.chkSharedSideSettings_CheckedChanged);
            // 
            // grpSideType
            // 
            this.grpSideType.Controls.Add(this.rdoSideJoin);
            this.grpSideType.Controls.Add(this.rdoSideNone);
            this.grpSideType.Controls.Add(this.rdoSideConform);
            this.grpSideType.Controls.Add(this.rdoSideFlat);
            this.grpSideType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSideType.Location = new System.Drawing.Point(4, 44);
            this.grpSideType.Name = "grpSideType";
            this.grpSideType.Size = new System.Drawing.Size(160, 112);
            this.grpSideType.TabIndex = 10;
            this.grpSideType.TabStop = false;
            this.grpSideType.Text = "Side Type";
            // 
            // rdoSideJoin
            // 
            this.rdoSideJoin.AutoSize = true;
            this.rdoSideJoin.Location = new System.Drawing.Point(12, 20);
            this.rdoSideJoin.Name = "rdoSideJoin";
            this.rdoSideJoin.Size = new System.Drawing.Size(74, 17);
            this.rdoSideJoin.TabIndex = 0;
            this.rdoSideJoin.TabStop = true;
            this.rdoSideJoin.Text = "Join to top";
            this.rdoSideJoin.UseVisualStyleBackColor = true;
            this.rdoSideJoin.CheckedChanged += new System.EventHandler(this.rdoSideJoin_CheckedChanged);
            // 
            // rdoSideNone
            // 
            this.rdoSideNone.AutoSize = true;
            this.rdoSideNone.Location = new System.Drawing.Point(12, 92);
            this.rdoSideNone.Name = "rdoSideNone";
            this.rdoSideNone.Size = new System.Drawing.Size(66, 17);
            this.rdoSideNone.TabIndex = 3;
            this.rdoSideNone.TabStop = true;
            this.rdoSideNone.Text = "No sides";
            this.rdoSideNone.UseVisualStyleBackColor = true;
            this.rdoSideNone.CheckedChanged += new System.EventHandler(this.rdoSideNone_CheckedChanged);
            // 
            // rdoSideConform
            // 
            this.rdoSideConform.AutoSize = true;
            this.rdoSideConform.Location = new System.Drawing.Point(12, 68);
            this.rdoSideConform.Name = "rdoSideConform";
            this.rdoSideConform.Size = new System.Drawing.Size(117, 17);
            this.rdoSideConform.TabIndex = 2;
            this.rdoSideConform.TabStop = true;
            this.rdoSideConform.Text = "Surface conforming";
            this.rdoSideConform.UseVisualStyleBackColor = true;
            this.rdoSideConform.CheckedChanged += new System.EventHandler(this.rdoSideConform_CheckedChanged);
            // 
            // rdoSideFlat
            // 
            this.rdoSideFlat.AutoSize = true;
            this.rdoSideFlat.Location = new System.Drawing.Point(12, 44);
            this.rdoSideFlat.Name = "rdoSideFlat";
            this.rdoSideFlat.Size = new System.Drawing.Size(42, 17);
            this.rdoSideFlat.TabIndex = 1;
            this.rdoSideFlat.TabStop = true;
            this.rdoSideFlat.Text = "Flat";
            this.rdoSideFlat.UseVisualStyleBackColor = true;
            this.rdoSideFlat.CheckedChanged += new System.EventHandler(this.rdoSideFlat_CheckedChanged);
            // 
            // grpSideWidth
            // 
            this.grpSideWidth.Controls.Add(this.cboSideWidthField);
            this.grpSideWidth.Controls.Add(this.rdoSideWidthField);
            this.grpSideWidth.Controls.Add(this.udSideWidth);
            this.grpSideWidth.Controls.Add(this.rdoSideWidthManual);
            this.grpSideWidth.Enabled = false;
            this.grpSideWidth.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSideWidth.Location = new System.Drawing.Point(4, 268);
            this.grpSideWidth.Name = "grpSideWidth";
            this.grpSideWidth.Size = new System.Drawing.Size(160, 108);
            this.grpSideWidth.TabIndex = 14;
            this.grpSideWidth.TabStop = false;
            this.grpSideWidth.Text = "Width";
            this.grpSideWidth.Visible = false;
            // 
            // cboSideWidthField
            // 
            this.cboSideWidthField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSideWidthField.Enabled = false;
            this.cboSideWidthField.FormattingEnabled = true;
            this.cboSideWidthField.Location = new System.Drawing.Point(32, 80);
            this.cboSideWidthField.Name = "cboSideWidthField";
            this.cboSideWidthField.Size = new System.Drawing.Size(121, 21);
            this.cboSideWidthField.TabIndex = 4;
            this.cboSideWidthField.SelectedIndexChanged += new System.EventHandler(this.cboSideWidthField_SelectedIndexChanged);
            // 
            // rdoSideWidthField
            // 
            this.rdoSideWidthField.AutoSize = true;
            this.rdoSideWidthField.Location = new System.Drawing.Point(12, 60);
            this.rdoSideWidthField.Name = "rdoSideWidthField";
            this.rdoSideWidthField.Size = new System.Drawing.Size(95, 17);
            this.rdoSideWidthField.TabIndex = 3;
            this.rdoSideWidthField.TabStop = true;
            this.rdoSideWidthField.Text = "Use field value";
            this.rdoSideWidthField.UseVisualStyleBackColor = true;
            this.rdoSideWidthField.CheckedChanged += new System.EventHandler(this.rdoSideWidthField_CheckedChanged);
            // 
            // udSideWidth
            // 
            this.udSideWidth.DecimalPlaces = 2;
            this.udSideWidth.Enabled = false;
            this.udSideWidth.Location = new System.Drawing.Point(32, 36);
            this.udSideWidth.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.udSideWidth.Name = "udSideWidth";
            this.udSideWidth.Size = new System.Drawing.Size(120, 20);
            this.udSideWidth.TabIndex = 2;
            this.udSideWidth.ValueChanged += new System.EventHandler(this.udSideWidth_ValueChanged);
            // 
            // rdoSideWidthManual
            // 
            this.rdoSideWidthManual.AutoSize = true;
            this.rdoSideWidthManual.Location = new System.Drawing.Point(12, 16);
            this.rdoSideWidthManual.Name = "rdoSideWidthManual";
            this.rdoSideWidthManual.Size = new System.Drawing.Size(94, 17);
            this.rdoSideWidthManual.TabIndex = 1;
            this.rdoSideWidthManual.TabStop = true;
            this.rdoSideWidthManual.Text = "Enter manually";
            this.rdoSideWidthManual.UseVisualStyleBackColor = true;
            this.rdoSideWidthManual.CheckedChanged += new System.EventHandler(this.rdoSideWidthManual_CheckedChanged);
            // 
            // grpSideExtrude
            // 
            this.grpSideExtrude.Controls.Add(this.cboSideHeightField);
            this.grpSideExtrude.Controls.Add(this.rdoSideHeightField);
            this.grpSideExtrude.Controls.Add(this.udSideHeight);
            this.grpSideExtrude.Controls.Add(this.rdoSideHeightManual);
            this.grpSideExtrude.Enabled = false;
            this.grpSideExtrude.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSideExtrude.Location = new System.Drawing.Point(4, 160);
            this.grpSideExtrude.Name = "grpSideExtrude";
            this.grpSideExtrude.Size = new System.Drawing.Size(160, 108);
            this.grpSideExtrude.TabIndex = 11;
            this.grpSideExtrude.TabStop = false;
            this.grpSideExtrude.Text = "Extrusion Height";
            // 
            // cboSideHeightField
            // 
            this.cboSideHeightField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSideHeightField.Enabled = false;
            this.cboSideHeightField.FormattingEnabled = true;
            this.cboSideHeightField.Location = new System.Drawing.Point(32, 80);
            this.cboSideHeightField.Name = "cboSideHeightField";
            this.cboSideHeightField.Size = new System.Drawing.Size(121, 21);
            this.cboSideHeightField.TabIndex = 4;
            this.cboSideHeightField.SelectedIndexChanged += new System.EventHandler(this.cboSideHeightField_SelectedIndexChanged);
            // 
            // rdoSideHeightField
            // 
            this.rdoSideHeightField.AutoSize = true;
            this.rdoSideHeightField.Location = new System.Drawing.Point(12, 60);
            this.rdoSideHeightField.Name = "rdoSideHeightField";
            this.rdoSideHeightField.Size = new System.Drawing.Size(95, 17);
            this.rdoSideHeightField.TabIndex = 3;
            this.rdoSideHeightField.TabStop = true;
            this.rdoSideHeightField.Text = "Use field value";
            this.rdoSideHeightField.UseVisualStyleBackColor = true;
            this.rdoSideHeightField.CheckedChanged += new System.EventHandler(this.rdoSideHeightField_CheckedChanged);
            // 
            // udSideHeight
            // 
            this.udSideHeight.DecimalPlaces = 2;
            this.udSideHeight.Enabled = false;
            this.udSideHeight.Location = new System.Drawing.Point(32, 36);
            this.udSideHeight.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.udSideHeight.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this.udSideHeight.Name = "udSideHeight";
            this.udSideHeight.Size = new System.Drawing.Size(120, 20);
            this.udSideHeight.TabIndex = 2;
            this.udSideHeight.ValueChanged += new System.EventHandler(this.udSideHeight_ValueChanged);
            // 
            // rdoSideHeightManual
            // 
            this.rdoSideHeightManual.AutoSize = true;
            this.rdoSideHeightManual.Location = new System.Drawing.Point(12, 16);
            this.rdoSideHeightManual.Name = "rdoSideHeightManual";
            this.rdoSideHeightManual.Size = new System.Drawing.Size(94, 17);
            this.rdoSideHeightManual.TabIndex = 1;
            this.rdoSideHeightManual.TabStop = true;
            this.rdoSideHeightManual.Text = "Enter manually";
            this.rdoSideHeightManual.UseVisualStyleBackColor = true;
            this.rdoSideHeightManual.CheckedChanged += new System.EventHandler(this.rdoSideHeightManual_CheckedChanged);
            // 
            // grpSideMaterial
            // 
            this.grpSideMaterial.Controls.Add(this.grpSideTextureChoice);
            this.grpSideMaterial.Controls.Add(this.grpSideTexPreview);
            this.grpSideMaterial.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSideMaterial.Location = new System.Drawing.Point(0, 4);
            this.grpSideMaterial.Name = "grpSideMaterial";
            this.grpSideMaterial.Size = new System.Drawing.Size(192, 380);
            this.grpSideMaterial.TabIndex = 16;
            this.grpSideMaterial.TabStop = false;
            this.grpSideMaterial.Text = "Material";
            // 
            // grpSideTextureChoice
            // 
            this.grpSideTextureChoice.Controls.Add(this.txtSideTextureFile);
            this.grpSideTextureChoice.Controls.Add(this.btnSideBrowseTexLib);
            this.grpSideTextureChoice.Controls.Add(this.rdoSideTex);
            this.grpSideTextureChoice.Controls.Add(this.rdoSideColor);
            this.grpSideTextureChoice.Controls.Add(this.cboSideColor);
            this.grpSideTextureChoice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSideTextureChoice.Location = new System.Drawing.Point(4, 20);
            this.grpSideTextureChoice.Name = "grpSideTextureChoice";
            this.grpSideTextureChoice.Size = new System.Drawing.Size(184, 112);
            this.grpSideTextureChoice.TabIndex = 6;
            this.grpSideTextureChoice.TabStop = false;
            this.grpSideTextureChoice.Text = "Choose Color or Texture";
            // 
            // txtSideTextureFile
            // 
            this.txtSideTextureFile.Location = new System.Drawing.Point(20, 80);
            this.txtSideTextureFile.Name = "txtSideTextureFile";
            this.txtSideTextureFile.ReadOnly = true;
            this.txtSideTextureFile.Size = new System.Drawing.Size(128, 20);
            this.txtSideTextureFile.TabIndex = 4;
            // 
            // btnSideBrowseTexLib
            // 
            this.btnSideBrowseTexLib.Enabled = false;
            this.btnSideBrowseTexLib.Image = global::ZalroFen.MxExtension.Properties.Resources.Load_16;
            this.btnSideBrowseTexLib.Location = new System.Drawing.Point(152, 76);
            this.btnSideBrowseTexLib.Name = "btnSideBrowseTexLib";
            this.btnSideBrowseTexLib.Size = new System.Drawing.Size(28, 28);
            this.btnSideBrowseTexLib.TabIndex = 3;
            this.ToolTips.SetToolTip(this.btnSideBrowseTexLib, "Browse for a texture");
            this.btnSideBrowseTexLib.UseVisualStyleBackColor = true;
            this.btnSideBrowseTexLib.Click += new System.EventHandler(this.btnSideBrowseTexLib_Click);
            // 
            // rdoSideTex
            // 
            this.rdoSideTex.AutoSize = true;
            this.rdoSideTex.Location = new System.Drawing.Point(4, 60);
            this.rdoSideTex.Name = "rdoSideTex";
            this.rdoSideTex.Size = new System.Drawing.Size(105, 17);
            this.rdoSideTex.TabIndex = 2;
            this.rdoSideTex.TabStop = true;
            this.rdoSideTex.Text = "Choose a texture";
            this.rdoSideTex.UseVisualStyleBackColor = true;
            this.rdoSideTex.CheckedChanged += new System.EventHandler(this.rdoSideTex_CheckedChanged);
            // 
            // rdoSideColor
            // 
            this.rdoSideColor.AutoSize = true;
            this.rdoSideColor.Location = new System.Drawing.Point(4, 16);
            this.rdoSideColor.Name = "rdoSideColor";
            this.rdoSideColor.Size = new System.Drawing.Size(96, 17);
            this.rdoSideColor.TabIndex = 0;
            this.rdoSideColor.TabStop = true;
            this.rdoSideColor.Text = "Choose a color";
            this.rdoSideColor.UseVisualStyleBackColor = true;
            this.rdoSideColor.CheckedChanged += new System.EventHandler(this.rdoSideColor_CheckedChanged);
            // 
            // cboSideColor
            // 
            this.cboSideColor.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cboSideColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSideColor.Enabled = false;
            this.cboSideColor.ForeColor = System.Drawing.Color.Black;
            this.cboSideColor.FormattingEnabled = true;
            this.cboSideColor.Items.AddRange(new object[] {
            "Custom...",
            "Custom...",
            "Custom...",
            "Custom..."});
            this.cboSideColor.Location = new System.Drawing.Point(20, 36);
            this.cboSideColor.Name = "cboSideColor";
            this.cboSideColor.SelectedColor = System.Drawing.Color.White;
            this.cboSideColor.Size = new System.Drawing.Size(148, 21);
            this.cboSideColor.TabIndex = 1;
            this.cboSideColor.SelectedIndexChanged += new System.EventHandler(this.cboSideColor_SelectedIndexChanged);
            // 
            // grpSideTexPreview
            // 
            this.grpSideTexPreview.Controls.Add(this.btnSideTexDetails);
            this.grpSideTexPreview.Controls.Add(this.pctSideTexPreview);
            this.grpSideTexPreview.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSideTexPreview.Location = new System.Drawing.Point(4, 140);
            this.grpSideTexPreview.Name = "grpSideTexPreview";
            this.grpSideTexPreview.Size = new System.Drawing.Size(184, 156);
            this.grpSideTexPreview.TabIndex = 9;
            this.grpSideTexPreview.TabStop = false;
            this.grpSideTexPreview.Text = "Preview";
            // 
            // btnSideTexDetails
            // 
            this.btnSideTexDetails.Enabled = false;
            this.btnSideTexDetails.Image = global::ZalroFen.MxExtension.Properties.Resources.Properties_16;
            this.btnSideTexDetails.Location = new System.Drawing.Point(140, 20);
            this.btnSideTexDetails.Name = "btnSideTexDetails";
            this.btnSideTexDetails.Size = new System.Drawing.Size(28, 28);
            this.btnSideTexDetails.TabIndex = 0;
            this.ToolTips.SetToolTip(this.btnSideTexDetails, "Texture Properties");
            this.btnSideTexDetails.UseVisualStyleBackColor = true;
            this.btnSideTexDetails.Click += new System.EventHandler(this.btnSideTexDetails_Click);
            // 
            // pctSideTexPreview
            // 
            this.pctSideTexPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pctSideTexPreview.Location = new System.Drawing.Point(4, 20);
            this.pctSideTexPreview.Name = "pctSideTexPreview";
            this.pctSideTexPreview.Size = new System.Drawing.Size(130, 130);
            this.pctSideTexPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctSideTexPreview.TabIndex = 0;
            this.pctSideTexPreview.TabStop = false;
            // 
            // btnBrowseModelFile
            // 
            this.btnBrowseModelFile.Image = global::ZalroFen.MxExtension.Properties.Resources.Load_16;
            this.btnBrowseModelFile.Location = new System.Drawing.Point(144, 21);
            this.btnBrowseModelFile.Name = "btnBrowseModelFile";
            this.btnBrowseModelFile.Size = new System.Drawing.Size(28, 28);
            this.btnBrowseModelFile.TabIndex = 4;
            this.ToolTips.SetToolTip(this.btnBrowseModelFile, "Browse for model file");
            this.btnBrowseModelFile.UseVisualStyleBackColor = true;
            this.btnBrowseModelFile.Click += new System.EventHandler(this.btnBrowseModelFile_Click);
            // 
            // btnNewRandomChoice
            // 
            this.btnNewRandomChoice.Image = global::ZalroFen.MxExtension.Properties.Resources.New_16;
            this.btnNewRandomChoice.Location = new System.Drawing.Point(8, 24);
            this.btnNewRandomChoice.Name = "btnNewRandomChoice";
            this.btnNewRandomChoice.Size = new System.Drawing.Size(28, 28);
            this.btnNewRandomChoice.TabIndex = 0;
            this.ToolTips.SetToolTip(this.btnNewRandomChoice, "Add random choice");
            this.btnNewRandomChoice.UseVisualStyleBackColor = true;
            this.btnNewRandomChoice.Click += new System.EventHandler(this.btnNewRandomChoice_Click);
            // 
            // btnDeleteRandomChoice
            // 
            this.btnDeleteRandomChoice.Enabled = false;
            this.btnDeleteRandomChoice.Image = global::ZalroFen.MxExtension.Properties.Resources.Delete_16;
            this.btnDeleteRandomChoice.Location = new System.Drawing.Point(36, 24);
            this.btnDeleteRandomChoice.Name = "btnDeleteRandomChoice";
            this.btnDeleteRandomChoice.Size = new System.Drawing.Size(28, 28);
            this.btnDeleteRandomChoice.TabIndex = 1;
            this.ToolTips.SetToolTip(this.btnDeleteRandomChoice, "Delete selected choice");
            this.btnDeleteRandomChoice.UseVisualStyleBackColor = true;
            this.btnDeleteRandomChoice.Click += new System.EventHandler(this.btnDeleteRandomChoice_Click);
            // 
            // btnDeleteFieldMapItem
            // 
            this.btnDeleteFieldMapItem.Enabled = false;
            this.btnDeleteFieldMapItem.Image = global::ZalroFen.MxExtension.Properties.Resources.Delete_16;
            this.btnDeleteFieldMapItem.Location = new System.Drawing.Point(36, 60);
            this.btnDeleteFieldMapItem.Name = "btnDeleteFieldMapItem";
            this.btnDeleteFieldMapItem.Size = new System.Drawing.Size(28, 28);
            this.btnDeleteFieldMapItem.TabIndex = 108;
            this.ToolTips.SetToolTip(this.btnDeleteFieldMapItem, "Delete value(s)");
            this.btnDeleteFieldMapItem.UseVisualStyleBackColor = true;
            this.btnDeleteFieldMapItem.Click += new System.EventHandler(this.btnDeleteFieldMapItem_Click);
            // 
            // btnNewFieldMapItem
            // 
            this.btnNewFieldMapItem.Image = global::ZalroFen.MxExtension.Properties.Resources.New_16;
            this.btnNewFieldMapItem.Location = new System.Drawing.Point(8, 60);
            this.btnNewFieldMapItem.Name = "btnNewFieldMapItem";
            this.btnNewFieldMapItem.Size = new System.Drawing.Size(28, 28);
            this.btnNewFieldMapItem.TabIndex = 107;
            this.ToolTips.SetToolTip(this.btnNewFieldMapItem, "Add value");
            this.btnNewFieldMapItem.UseVisualStyleBackColor = true;
            this.btnNewFieldMapItem.Click += new System.EventHandler(this.btnNewFieldMapItem_Click);
            // 
            // btnAddAllFieldMapItems
            // 
            this.btnAddAllFieldMapItems.Image = global::ZalroFen.MxExtension.Properties.Resources.Refresh_16;
            this.btnAddAllFieldMapItems.Location = new System.Drawing.Point(64, 60);
            this.btnAddAllFieldMapItems.Name = "btnAddAllFieldMapItems";
            this.btnAddAllFieldMapItems.Size = new System.Drawing.Size(28, 28);
            this.btnAddAllFieldMapItems.TabIndex = 109;
            this.ToolTips.SetToolTip(this.btnAddAllFieldMapItems, "Add all values");
            this.btnAddAllFieldMapItems.UseVisualStyleBackColor = true;
            this.btnAddAllFieldMapItems.Click += new System.EventHandler(this.btnAddAllFieldMapItems_Click);
            // 
            // btnCustomizeTemplate
            // 
            this.btnCustomizeTemplate.Enabled = false;
            this.btnCustomizeTemplate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCustomizeTemplate.Location = new System.Drawing.Point(8, 376);
            this.btnCustomizeTemplate.Name = "btnCustomizeTemplate";
            this.btnCustomizeTemplate.Size = new System.Drawing.Size(104, 23);
            this.btnCustomizeTemplate.TabIndex = 1;
            this.btnCustomizeTemplate.Text = "Customize";
            this.ToolTips.SetToolTip(this.btnCustomizeTemplate, "Customize this template for this layer.");
            this.btnCustomizeTemplate.UseVisualStyleBackColor = true;
            this.btnCustomizeTemplate.Click += new System.EventHandler(this.btnCustomizeTemplate_Click);
            // 
            // btnBrowseTemplate
            // 
            this.btnBrowseTemplate.Enabled = false;
            this.btnBrowseTemplate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowseTemplate.Location = new System.Drawing.Point(129, 376);
            this.btnBrowseTemplate.Name = "btnBrowseTemplate";
            this.btnBrowseTemplate.Size = new System.Drawing.Size(104, 23);
            this.btnBrowseTemplate.TabIndex = 3;
            this.btnBrowseTemplate.Text = "Browse";
            this.ToolTips.SetToolTip(this.btnBrowseTemplate, "Browse for more folders containing templates for this layer.");
            this.btnBrowseTemplate.UseVisualStyleBackColor = true;
            this.btnBrowseTemplate.Click += new System.EventHandler(this.btnBrowseTemplate_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.Location = new System.Drawing.Point(238, 425);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 100;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(318, 425);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 101;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // pnlModels
            // 
            this.pnlModels.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlModels.BackColor = System.Drawing.Color.Transparent;
            this.pnlModels.Controls.Add(this.grpModel);
            this.pnlModels.Controls.Add(this.grpModelOptions);
            this.pnlModels.Enabled = false;
            this.pnlModels.Location = new System.Drawing.Point(345, 0);
            this.pnlModels.Name = "pnlModels";
            this.pnlModels.Size = new System.Drawing.Size(372, 416);
            this.pnlModels.TabIndex = 102;
            this.pnlModels.Visible = false;
            // 
            // grpModel
            // 
            this.grpModel.Controls.Add(this.grpModelPreview);
            this.grpModel.Controls.Add(this.grpChooseModel);
            this.grpModel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpModel.Location = new System.Drawing.Point(0, 4);
            this.grpModel.Name = "grpModel";
            this.grpModel.Size = new System.Drawing.Size(184, 408);
            this.grpModel.TabIndex = 110;
            this.grpModel.TabStop = false;
            this.grpModel.Text = "Model";
            // 
            // grpModelPreview
            // 
            this.grpModelPreview.Controls.Add(this.pctModelPreview);
            this.grpModelPreview.Location = new System.Drawing.Point(4, 80);
            this.grpModelPreview.Name = "grpModelPreview";
            this.grpModelPreview.Size = new System.Drawing.Size(176, 180);
            this.grpModelPreview.TabIndex = 1;
            this.grpModelPreview.TabStop = false;
            this.grpModelPreview.Text = "Model Preview";
            // 
            // pctModelPreview
            // 
            this.pctModelPreview.Location = new System.Drawing.Point(8, 20);
            this.pctModelPreview.Name = "pctModelPreview";
            this.pctModelPreview.Size = new System.Drawing.Size(156, 156);
            this.pctModelPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctModelPreview.TabIndex = 0;
            this.pctModelPreview.TabStop = false;
            // 
            // grpChooseModel
            // 
            this.grpChooseModel.Controls.Add(this.btnBrowseModelFile);
            this.grpChooseModel.Controls.Add(this.txtModelFileName);
            this.grpChooseModel.Location = new System.Drawing.Point(4, 20);
            this.grpChooseModel.Name = "grpChooseModel";
            this.grpChooseModel.Size = new System.Drawing.Size(176, 56);
            this.grpChooseModel.TabIndex = 0;
            this.grpChooseModel.TabStop = false;
            this.grpChooseModel.Text = "Choose Model";
            // 
            // txtModelFileName
            // 
            this.txtModelFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtModelFileName.Location = new System.Drawing.Point(8, 24);
            this.txtModelFileName.Name = "txtModelFileName";
            this.txtModelFileName.ReadOnly = true;
            this.txtModelFileName.Size = new System.Drawing.Size(132, 20);
            this.txtModelFileName.TabIndex = 3;
            // 
            // grpModelOptions
            // 
            this.grpModelOptions.Controls.Add(this.grpModelOffset);
            this.grpModelOptions.Controls.Add(this.chkSharedModelSettings);
            this.grpModelOptions.Controls.Add(this.grpModelOrient);
            this.grpModelOptions.Controls.Add(this.grpModelScale);
            this.grpModelOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpModelOptions.Location = new System.Drawing.Point(184, 4);
            this.grpModelOptions.Name = "grpModelOptions";
            this.grpModelOptions.Size = new System.Drawing.Size(184, 408);
            this.grpModelOptions.TabIndex = 111;
            this.grpModelOptions.TabStop = false;
            this.grpModelOptions.Text = "Options";
            // 
            // grpModelOffset
            // 
            this.grpModelOffset.Controls.Add(this.cboModelOffsetField);
            this.grpModelOffset.Controls.Add(this.rdoModelOffsetField);
            this.grpModelOffset.Controls.Add(this.rdoModelOffsetManual);
            this.grpModelOffset.Controls.Add(this.udModelOffset);
            this.grpModelOffset.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpModelOffset.Location = new System.Drawing.Point(4, 272);
            this.grpModelOffset.Name = "grpModelOffset";
            this.grpModelOffset.Size = new System.Drawing.Size(176, 108);
            this.grpModelOffset.TabIndex = 2;
            this.grpModelOffset.TabStop = false;
            this.grpModelOffset.Text = "Vertical Offset";
            // 
            // cboModelOffsetField
            // 
            this.cboModelOffsetField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboModelOffsetField.Enabled = false;
            this.cboModelOffsetField.FormattingEnabled = true;
            this.cboModelOffsetField.Location = new System.Drawing.Point(20, 80);
            this.cboModelOffsetField.Name = "cboModelOffsetField";
            this.cboModelOffsetField.Size = new System.Drawing.Size(148, 21);
            this.cboModelOffsetField.TabIndex = 3;
            this.cboModelOffsetField.SelectedIndexChanged += new System.EventHandler(this.cboModelOffsetField_SelectedIndexChanged);
            // 
            // rdoModelOffsetField
            // 
            this.rdoModelOffsetField.AutoSize = true;
            this.rdoModelOffsetField.Location = new System.Drawing.Point(4, 60);
            this.rdoModelOffsetField.Name = "rdoModelOffsetField";
            this.rdoModelOffsetField.Size = new System.Drawing.Size(85, 17);
            this.rdoModelOffsetField.TabIndex = 2;
            this.rdoModelOffsetField.TabStop = true;
            this.rdoModelOffsetField.Text = "Use this field";
            this.rdoModelOffsetField.UseVisualStyleBackColor = true;
            this.rdoModelOffsetField.CheckedChanged += new System.EventHandler(this.rdoModelOffsetField_CheckedChanged);
            // 
            // rdoModelOffsetManual
            // 
            this.rdoModelOffsetManual.AutoSize = true;
            this.rdoModelOffsetManual.Location = new System.Drawing.Point(4, 16);
            this.rdoModelOffsetManual.Name = "rdoModelOffsetManual";
            this.rdoModelOffsetManual.Size = new System.Drawing.Size(94, 17);
            this.rdoModelOffsetManual.TabIndex = 0;
            this.rdoModelOffsetManual.TabStop = true;
            this.rdoModelOffsetManual.Text = "Enter manually";
            this.rdoModelOffsetManual.UseVisualStyleBackColor = true;
            this.rdoModelOffsetManual.CheckedChanged += new System.EventHandler(this.rdoModelOffsetManual_CheckedChanged);
            // 
            // udModelOffset
            // 
            this.udModelOffset.DecimalPlaces = 1;
            this.udModelOffset.Enabled = false;
            this.udModelOffset.Location = new System.Drawing.Point(20, 36);
            this.udModelOffset.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.udModelOffset.Minimum = new decimal(new int[] {
            1000000,
            0,
            0,
            -2147483648});
            this.udModelOffset.Name = "udModelOffset";
            this.udModelOffset.Size = new System.Drawing.Size(148, 20);
            this.udModelOffset.TabIndex = 1;
            this.udModelOffset.ValueChanged += new System.EventHandler(this.udModelOffset_ValueChanged);
            // 
            // chkSharedModelSettings
            // 
            this.chkSharedModelSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSharedModelSettings.Location = new System.Drawing.Point(4, 20);
            this.chkSharedModelSettings.Name = "chkSharedModelSettings";
            this.chkSharedModelSettings.Size = new System.Drawing.Size(172, 28);
            this.chkSharedModelSettings.TabIndex = 3;
            this.chkSharedModelSettings.Text = "Same for all models in this layer";
            this.chkSharedModelSettings.UseVisualStyleBackColor = true;
            this.chkSharedModelSettings.CheckedChanged += new System.EventHandler(this.chkSharedModelSettings_CheckedChanged);
            // 
            // grpModelOrient
            // 
            this.grpModelOrient.Controls.Add(this.cboModelOrientField);
            this.grpModelOrient.Controls.Add(this.rdoModelOrientField);
            this.grpModelOrient.Controls.Add(this.rdoModelOrientManual);
            this.grpModelOrient.Controls.Add(this.udModelOrient);
            this.grpModelOrient.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpModelOrient.Location = new System.Drawing.Point(4, 160);
            this.grpModelOrient.Name = "grpModelOrient";
            this.grpModelOrient.Size = new System.Drawing.Size(176, 108);
            this.grpModelOrient.TabIndex = 1;
            this.grpModelOrient.TabStop = false;
            this.grpModelOrient.Text = "Orientation";
            // 
            // cboModelOrientField
            // 
            this.cboModelOrientField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboModelOrientField.Enabled = false;
            this.cboModelOrientField.FormattingEnabled = true;
            this.cboModelOrientField.Location = new System.Drawing.Point(20, 80);
            this.cboModelOrientField.Name = "cboModelOrientField";
            this.cboModelOrientField.Size = new System.Drawing.Size(148, 21);
            this.cboModelOrientField.TabIndex = 3;
            this.cboModelOrientField.SelectedIndexChanged += new System.EventHandler(this.cboModelOrientField_SelectedIndexChanged);
            // 
            // rdoModelOrientField
            // 
            this.rdoModelOrientField.AutoSize = true;
            this.rdoModelOrientField.Location = new System.Drawing.Point(4, 60);
            this.rdoModelOrientField.Name = "rdoModelOrientField";
            this.rdoModelOrientField.Size = new System.Drawing.Size(85, 17);
            this.rdoModelOrientField.TabIndex = 2;
            this.rdoModelOrientField.TabStop = true;
            this.rdoModelOrientField.Text = "Use this field";
            this.rdoModelOrientField.UseVisualStyleBackColor = true;
            this.rdoModelOrientField.CheckedChanged += new System.EventHandler(this.rdoModelOrientField_CheckedChanged);
            // 
            // rdoModelOrientManual
            // 
            this.rdoModelOrientManual.AutoSize = true;
            this.rdoModelOrientManual.Location = new System.Drawing.Point(4, 16);
            this.rdoModelOrientManual.Name = "rdoModelOrientManual";
            this.rdoModelOrientManual.Size = new System.Drawing.Size(94, 17);
            this.rdoModelOrientManual.TabIndex = 0;
            this.rdoModelOrientManual.TabStop = true;
            this.rdoModelOrientManual.Text = "Enter manually";
            this.rdoModelOrientManual.UseVisualStyleBackColor = true;
            this.rdoModelOrientManual.CheckedChanged += new System.EventHandler(this.rdoModelOrientManual_CheckedChanged);
            // 
            // udModelOrient
            // 
            this.udModelOrient.DecimalPlaces = 1;
            this.udModelOrient.Enabled = false;
            this.udModelOrient.Location = new System.Drawing.Point(20, 36);
            this.udModelOrient.Maximum = new decimal(new int[] {
            359,
            0,
            0,
            0});
            this.udModelOrient.Name = "udModelOrient";
            this.udModelOrient.Size = new System.Drawing.Size(148, 20);
            this.udModelOrient.TabIndex = 1;
            this.udModelOrient.ValueChanged += new System.EventHandler(this.udModelOrient_ValueChanged);
            // 
            // grpModelScale
            // 
            this.grpModelScale.Controls.Add(this.cboModelScaleField);
            this.grpModelScale.Controls.Add(this.rdoModelScaleField);
            this.grpModelScale.Controls.Add(this.rdoModelScaleManual);
            this.grpModelScale.Controls.Add(this.udModelScale);
            this.grpModelScale.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpModelScale.Location = new System.Drawing.Point(4, 48);
            this.grpModelScale.Name = "grpModelScale";
            this.grpModelScale.Size = new System.Drawing.Size(176, 108);
            this.grpModelScale.TabIndex = 0;
            this.grpModelScale.TabStop = false;
            this.grpModelScale.Text = "Scale";
            // 
            // cboModelScaleField
            // 
            this.cboModelScaleField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboModelScaleField.Enabled = false;
            this.cboModelScaleField.FormattingEnabled = true;
            this.cboModelScaleField.Location = new System.Drawing.Point(20, 80);
            this.cboModelScaleField.Name = "cboModelScaleField";
            this.cboModelScaleField.Size = new System.Drawing.Size(148, 21);
            this.cboModelScaleField.TabIndex = 3;
            this.cboModelScaleField.SelectedIndexChanged += new System.EventHandler(this.cboModelScaleField_SelectedIndexChanged);
            // 
            // rdoModelScaleField
            // 
            this.rdoModelScaleField.AutoSize = true;
            this.rdoModelScaleField.Location = new System.Drawing.Point(4, 60);
            this.rdoModelScaleField.Name = "rdoModelScaleField";
            this.rdoModelScaleField.Size = new System.Drawing.Size(85, 17);
            this.rdoModelScaleField.TabIndex = 2;
            this.rdoModelScaleField.TabStop = true;
            this.rdoModelScaleField.Text = "Use this field";
            this.rdoModelScaleField.UseVisualStyleBackColor = true;
            this.rdoModelScaleField.CheckedChanged += new System.EventHandler(this.rdoModelScaleField_CheckedChanged);
            // 
            // rdoModelScaleManual
            // 
            this.rdoModelScaleManual.AutoSize = true;
            this.rdoModelScaleManual.Location = new System.Drawing.Point(4, 16);
            this.rdoModelScaleManual.Name = "rdoModelScaleManual";
            this.rdoModelScaleManual.Size = new System.Drawing.Size(94, 17);
            this.rdoModelScaleManual.TabIndex = 0;
            this.rdoModelScaleManual.TabStop = true;
            this.rdoModelScaleManual.Text = "Enter manually";
            this.rdoModelScaleManual.UseVisualStyleBackColor = true;
            this.rdoModelScaleManual.CheckedChanged += new System.EventHandler(this.rdoModelScaleManual_CheckedChanged);
            // 
            // udModelScale
            // 
            this.udModelScale.DecimalPlaces = 2;
            this.udModelScale.Enabled = false;
            this.udModelScale.Location = new System.Drawing.Point(20, 36);
            this.udModelScale.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.udModelScale.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.udModelScale.Name = "udModelScale";
            this.udModelScale.Size = new System.Drawing.Size(148, 20);
            this.udModelScale.TabIndex = 1;
            this.udModelScale.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udModelScale.ValueChanged += new System.EventHandler(this.udModelScale_ValueChanged);
            // 
            // grpImageSize
            // 
            this.grpImageSize.Controls.Add(this.pnlImageSizeManual);
            this.grpImageSize.Controls.Add(this.rdoImageSizeManual);
            this.grpImageSize.Controls.Add(this.rdoImageSizeRaster);
            this.grpImageSize.Enabled = false;
            this.grpImageSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpImageSize.Location = new System.Drawing.Point(4, 96);
            this.grpImageSize.Name = "grpImageSize";
            this.grpImageSize.Size = new System.Drawing.Size(364, 148);
            this.grpImageSize.TabIndex = 3;
            this.grpImageSize.TabStop = false;
            this.grpImageSize.Text = "Image Size";
            // 
            // pnlImageSizeManual
            // 
            this.pnlImageSizeManual.Controls.Add(this.label7);
            this.pnlImageSizeManual.Controls.Add(this.chkLayerRatio);
            this.pnlImageSizeManual.Controls.Add(this.udImageWidth);
            this.pnlImageSizeManual.Controls.Add(this.udImageHeight);
            this.pnlImageSizeManual.Controls.Add(this.label8);
            this.pnlImageSizeManual.Enabled = false;
            this.pnlImageSizeManual.Location = new System.Drawing.Point(32, 64);
            this.pnlImageSizeManual.Name = "pnlImageSizeManual";
            this.pnlImageSizeManual.Size = new System.Drawing.Size(140, 76);
            this.pnlImageSizeManual.TabIndex = 5;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(4, 4);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(60, 20);
            this.label7.TabIndex = 0;
            this.label7.Text = "Width";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkLayerRatio
            // 
            this.chkLayerRatio.AutoSize = true;
            this.chkLayerRatio.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkLayerRatio.Location = new System.Drawing.Point(4, 52);
            this.chkLayerRatio.Name = "chkLayerRatio";
            this.chkLayerRatio.Size = new System.Drawing.Size(128, 17);
            this.chkLayerRatio.TabIndex = 4;
            this.chkLayerRatio.Text = "Use layer aspect ratio";
            this.chkLayerRatio.UseVisualStyleBackColor = true;
            this.chkLayerRatio.CheckedChanged += new System.EventHandler(this.chkLayerRatio_CheckedChanged);
            // 
            // udImageWidth
            // 
            this.udImageWidth.Location = new System.Drawing.Point(64, 4);
            this.udImageWidth.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.udImageWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udImageWidth.Name = "udImageWidth";
            this.udImageWidth.Size = new System.Drawing.Size(68, 20);
            this.udImageWidth.TabIndex = 1;
            this.udImageWidth.Value = new decimal(new int[] {
            512,
            0,
            0,
            0});
            this.udImageWidth.ValueChanged += new System.EventHandler(this.udImageWidth_ValueChanged);
            // 
            // udImageHeight
            // 
            this.udImageHeight.Location = new System.Drawing.Point(64, 28);
            this.udImageHeight.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.udImageHeight.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udImageHeight.Name = "udImageHeight";
            this.udImageHeight.Size = new System.Drawing.Size(68, 20);
            this.udImageHeight.TabIndex = 3;
            this.udImageHeight.Value = new decimal(new int[] {
            512,
            0,
            0,
            0});
            this.udImageHeight.ValueChanged += new System.EventHandler(this.udImageHeight_ValueChanged);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(4, 28);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(60, 20);
            this.label8.TabIndex = 2;
            this.label8.Text = "Height";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // rdoImageSizeManual
            // 
            this.rdoImageSizeManual.AutoSize = true;
            this.rdoImageSizeManual.Location = new System.Drawing.Point(8, 44);
            this.rdoImageSizeManual.Name = "rdoImageSizeManual";
            this.rdoImageSizeManual.Size = new System.Drawing.Size(112, 17);
            this.rdoImageSizeManual.TabIndex = 7;
            this.rdoImageSizeManual.TabStop = true;
            this.rdoImageSizeManual.Text = "Specify image size";
            this.rdoImageSizeManual.UseVisualStyleBackColor = true;
            this.rdoImageSizeManual.CheckedChanged += new System.EventHandler(this.rdoImageSizeManual_CheckedChanged);
            // 
            // rdoImageSizeRaster
            // 
            this.rdoImageSizeRaster.AutoSize = true;
            this.rdoImageSizeRaster.Location = new System.Drawing.Point(8, 20);
            this.rdoImageSizeRaster.Name = "rdoImageSizeRaster";
            this.rdoImageSizeRaster.Size = new System.Drawing.Size(129, 17);
            this.rdoImageSizeRaster.TabIndex = 6;
            this.rdoImageSizeRaster.TabStop = true;
            this.rdoImageSizeRaster.Text = "Use source raster size";
            this.rdoImageSizeRaster.UseVisualStyleBackColor = true;
            this.rdoImageSizeRaster.CheckedChanged += new System.EventHandler(this.rdoImageSizeRaster_CheckedChanged);
            // 
            // rdoRasterScreenshot
            // 
            this.rdoRasterScreenshot.AutoSize = true;
            this.rdoRasterScreenshot.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoRasterScreenshot.Location = new System.Drawing.Point(8, 68);
            this.rdoRasterScreenshot.Name = "rdoRasterScreenshot";
            this.rdoRasterScreenshot.Size = new System.Drawing.Size(163, 17);
            this.rdoRasterScreenshot.TabIndex = 2;
            this.rdoRasterScreenshot.TabStop = true;
            this.rdoRasterScreenshot.Text = "Use a screenshot of the layer";
            this.rdoRasterScreenshot.UseVisualStyleBackColor = true;
            this.rdoRasterScreenshot.CheckedChanged += new System.EventHandler(this.rdoRasterScreenshot_CheckedChanged);
            // 
            // rdoRasterCopySource
            // 
            this.rdoRasterCopySource.AutoSize = true;
            this.rdoRasterCopySource.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoRasterCopySource.Location = new System.Drawing.Point(8, 44);
            this.rdoRasterCopySource.Name = "rdoRasterCopySource";
            this.rdoRasterCopySource.Size = new System.Drawing.Size(194, 17);
            this.rdoRasterCopySource.TabIndex = 1;
            this.rdoRasterCopySource.TabStop = true;
            this.rdoRasterCopySource.Text = "Copy the source to the output folder";
            this.rdoRasterCopySource.UseVisualStyleBackColor = true;
            this.rdoRasterCopySource.CheckedChanged += new System.EventHandler(this.rdoRasterCopySource_CheckedChanged);
            // 
            // rdoRasterDirectRef
            // 
            this.rdoRasterDirectRef.AutoSize = true;
            this.rdoRasterDirectRef.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoRasterDirectRef.Location = new System.Drawing.Point(8, 20);
            this.rdoRasterDirectRef.Name = "rdoRasterDirectRef";
            this.rdoRasterDirectRef.Size = new System.Drawing.Size(309, 17);
            this.rdoRasterDirectRef.TabIndex = 0;
            this.rdoRasterDirectRef.TabStop = true;
            this.rdoRasterDirectRef.Text = "Reference the source image without converting or copying it";
            this.rdoRasterDirectRef.UseVisualStyleBackColor = true;
            this.rdoRasterDirectRef.CheckedChanged += new System.EventHandler(this.rdoRasterDirectRef_CheckedChanged);
            // 
            // lblLayerType
            // 
            this.lblLayerType.Location = new System.Drawing.Point(6, 36);
            this.lblLayerType.Name = "lblLayerType";
            this.lblLayerType.Size = new System.Drawing.Size(133, 26);
            this.lblLayerType.TabIndex = 4;
            this.lblLayerType.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lstRandomChoices
            // 
            this.lstRandomChoices.CheckBoxes = true;
            this.lstRandomChoices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colRandomChoiceName});
            this.lstRandomChoices.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstRandomChoices.FullRowSelect = true;
            this.lstRandomChoices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstRandomChoices.HideSelection = false;
            this.lstRandomChoices.LabelEdit = true;
            this.lstRandomChoices.Location = new System.Drawing.Point(8, 56);
            this.lstRandomChoices.MultiSelect = false;
            this.lstRandomChoices.Name = "lstRandomChoices";
            this.lstRandomChoices.Size = new System.Drawing.Size(160, 272);
            this.lstRandomChoices.TabIndex = 2;
            this.lstRandomChoices.UseCompatibleStateImageBehavior = false;
            this.lstRandomChoices.View = System.Windows.Forms.View.Details;
            this.lstRandomChoices.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lstRandomChoices_ItemChecked);
            this.lstRandomChoices.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lstRandomChoices_AfterLabelEdit);
            this.lstRandomChoices.SelectedIndexChanged += new System.EventHandler(this.lstRandomChoices_SelectedIndexChanged);
            // 
            // colRandomChoiceName
            // 
            this.colRandomChoiceName.Text = "";
            this.colRandomChoiceName.Width = 141;
            // 
            // cboFieldMapField
            // 
            this.cboFieldMapField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFieldMapField.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboFieldMapField.FormattingEnabled = true;
            this.cboFieldMapField.Location = new System.Drawing.Point(8, 36);
            this.cboFieldMapField.Name = "cboFieldMapField";
            this.cboFieldMapField.Size = new System.Drawing.Size(160, 21);
            this.cboFieldMapField.TabIndex = 0;
            this.cboFieldMapField.SelectedIndexChanged += new System.EventHandler(this.cboFieldMapField_SelectedIndexChanged);
            // 
            // lstFieldMapValues
            // 
            this.lstFieldMapValues.CheckBoxes = true;
            this.lstFieldMapValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colValue});
            this.lstFieldMapValues.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstFieldMapValues.FullRowSelect = true;
            this.lstFieldMapValues.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstFieldMapValues.HideSelection = false;
            this.lstFieldMapValues.LabelEdit = true;
            this.lstFieldMapValues.Location = new System.Drawing.Point(8, 92);
            this.lstFieldMapValues.MultiSelect = false;
            this.lstFieldMapValues.Name = "lstFieldMapValues";
            this.lstFieldMapValues.Size = new System.Drawing.Size(160, 244);
            this.lstFieldMapValues.TabIndex = 1;
            this.lstFieldMapValues.UseCompatibleStateImageBehavior = false;
            this.lstFieldMapValues.View = System.Windows.Forms.View.Details;
            this.lstFieldMapValues.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lstFieldMapValues_ItemChecked);
            this.lstFieldMapValues.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lstFieldMapValues_AfterLabelEdit);
            this.lstFieldMapValues.SelectedIndexChanged += new System.EventHandler(this.lstFieldMapValues_SelectedIndexChanged);
            this.lstFieldMapValues.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lstFieldMapValues_BeforeLabelEdit);
            // 
            // colValue
            // 
            this.colValue.Text = "";
            this.colValue.Width = 141;
            // 
            // btnApply
            // 
            this.btnApply.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnApply.Enabled = false;
            this.btnApply.Location = new System.Drawing.Point(398, 425);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 102;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // grpRandomChoices
            // 
            this.grpRandomChoices.Controls.Add(this.btnDeleteRandomChoice);
            this.grpRandomChoices.Controls.Add(this.btnNewRandomChoice);
            this.grpRandomChoices.Controls.Add(this.lstRandomChoices);
            this.grpRandomChoices.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpRandomChoices.Location = new System.Drawing.Point(160, 4);
            this.grpRandomChoices.Name = "grpRandomChoices";
            this.grpRandomChoices.Size = new System.Drawing.Size(176, 408);
            this.grpRandomChoices.TabIndex = 107;
            this.grpRandomChoices.TabStop = false;
            this.grpRandomChoices.Text = "Random Choices";
            this.grpRandomChoices.Visible = false;
            // 
            // grpFieldMap
            // 
            this.grpFieldMap.Controls.Add(this.btnAddAllFieldMapItems);
            this.grpFieldMap.Controls.Add(this.cboFieldMapField);
            this.grpFieldMap.Controls.Add(this.btnDeleteFieldMapItem);
            this.grpFieldMap.Controls.Add(this.lstFieldMapValues);
            this.grpFieldMap.Controls.Add(this.btnNewFieldMapItem);
            this.grpFieldMap.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpFieldMap.Location = new System.Drawing.Point(160, 4);
            this.grpFieldMap.Name = "grpFieldMap";
            this.grpFieldMap.Size = new System.Drawing.Size(176, 408);
            this.grpFieldMap.TabIndex = 108;
            this.grpFieldMap.TabStop = false;
            this.grpFieldMap.Text = "Distinguishing Attribute";
            this.grpFieldMap.Visible = false;
            // 
            // grpSubMethod
            // 
            this.grpSubMethod.Controls.Add(this.chkBoxCentroidPoly);
            this.grpSubMethod.Controls.Add(this.rdoSubTemplate);
            this.grpSubMethod.Controls.Add(this.rdoSubModelAttribute);
            this.grpSubMethod.Controls.Add(this.rdoSubImage);
            this.grpSubMethod.Controls.Add(this.lblLayerType);
            this.grpSubMethod.Controls.Add(this.rdoSubRandom);
            this.grpSubMethod.Controls.Add(this.rdoSubSingle);
            this.grpSubMethod.Controls.Add(this.rdoSubValue);
            this.grpSubMethod.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSubMethod.Location = new System.Drawing.Point(6, 4);
            this.grpSubMethod.Name = "grpSubMethod";
            this.grpSubMethod.Size = new System.Drawing.Size(154, 408);
            this.grpSubMethod.TabIndex = 109;
            this.grpSubMethod.TabStop = false;
            this.grpSubMethod.Text = "Substitution Method  ";
            // 
            // chkBoxCentroidPoly
            // 
            this.chkBoxCentroidPoly.AutoSize = true;
            this.chkBoxCentroidPoly.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkBoxCentroidPoly.Location = new System.Drawing.Point(28, 64);
            this.chkBoxCentroidPoly.Name = "chkBoxCentroidPoly";
            this.chkBoxCentroidPoly.Size = new System.Drawing.Size(95, 19);
            this.chkBoxCentroidPoly.TabIndex = 114;
            this.chkBoxCentroidPoly.Text = "Use centroid";
            this.chkBoxCentroidPoly.UseVisualStyleBackColor = true;
            this.chkBoxCentroidPoly.Visible = false;
            this.chkBoxCentroidPoly.CheckedChanged += new System.EventHandler(this.chkBoxCentroidPoly_CheckedChanged);
            // 
            // rdoSubTemplate
            // 
            this.rdoSubTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rdoSubTemplate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoSubTemplate.Location = new System.Drawing.Point(2, 324);
            this.rdoSubTemplate.Name = "rdoSubTemplate";
            this.rdoSubTemplate.Padding = new System.Windows.Forms.Padding(2);
            this.rdoSubTemplate.SelectedColor = System.Drawing.Color.LightSkyBlue;
            this.rdoSubTemplate.Size = new System.Drawing.Size(146, 38);
            this.rdoSubTemplate.TabIndex = 6;
            this.rdoSubTemplate.Text = "Template";
            this.rdoSubTemplate.UseVisualStyleBackColor = false;
            this.rdoSubTemplate.CheckedChanged += new System.EventHandler(this.rdoSubTemplate_CheckedChanged);
            // 
            // rdoSubModelAttribute
            // 
            this.rdoSubModelAttribute.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rdoSubModelAttribute.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoSubModelAttribute.Location = new System.Drawing.Point(2, 276);
            this.rdoSubModelAttribute.Name = "rdoSubModelAttribute";
            this.rdoSubModelAttribute.Padding = new System.Windows.Forms.Padding(2);
            this.rdoSubModelAttribute.SelectedColor = System.Drawing.Color.LightSkyBlue;
            this.rdoSubModelAttribute.Size = new System.Drawing.Size(146, 38);
            this.rdoSubModelAttribute.TabIndex = 5;
            this.rdoSubModelAttribute.Text = "Model Attribute";
            this.rdoSubModelAttribute.UseVisualStyleBackColor = false;
            this.rdoSubModelAttribute.Visible = false;
            this.rdoSubModelAttribute.CheckedChanged += new System.EventHandler(this.rdoSubModelAttribute_CheckedChanged);
            // 
            // rdoSubImage
            // 
            this.rdoSubImage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rdoSubImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoSubImage.Location = new System.Drawing.Point(2, 228);
            this.rdoSubImage.Name = "rdoSubImage";
            this.rdoSubImage.Padding = new System.Windows.Forms.Padding(2);
            this.rdoSubImage.SelectedColor = System.Drawing.Color.LightSkyBlue;
            this.rdoSubImage.Size = new System.Drawing.Size(146, 38);
            this.rdoSubImage.TabIndex = 3;
            this.rdoSubImage.Text = "Image";
            this.rdoSubImage.UseVisualStyleBackColor = false;
            this.rdoSubImage.CheckedChanged += new System.EventHandler(this.rdoSubImage_CheckedChanged);
            // 
            // rdoSubRandom
            // 
            this.rdoSubRandom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rdoSubRandom.Enabled = false;
            this.rdoSubRandom.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoSubRandom.Location = new System.Drawing.Point(2, 177);
            this.rdoSubRandom.Name = "rdoSubRandom";
            this.rdoSubRandom.Padding = new System.Windows.Forms.Padding(2);
            this.rdoSubRandom.SelectedColor = System.Drawing.Color.LightSkyBlue;
            this.rdoSubRandom.Size = new System.Drawing.Size(147, 38);
            this.rdoSubRandom.TabIndex = 2;
            this.rdoSubRandom.Text = "Random";
            this.rdoSubRandom.UseVisualStyleBackColor = false;
            this.rdoSubRandom.CheckedChanged += new System.EventHandler(this.rdoSubRandom_CheckedChanged);
            // 
            // rdoSubSingle
            // 
            this.rdoSubSingle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rdoSubSingle.Enabled = false;
            this.rdoSubSingle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoSubSingle.Location = new System.Drawing.Point(2, 88);
            this.rdoSubSingle.Name = "rdoSubSingle";
            this.rdoSubSingle.Padding = new System.Windows.Forms.Padding(2);
            this.rdoSubSingle.SelectedColor = System.Drawing.Color.LightSkyBlue;
            this.rdoSubSingle.Size = new System.Drawing.Size(146, 38);
            this.rdoSubSingle.TabIndex = 0;
            this.rdoSubSingle.Text = "Single";
            this.rdoSubSingle.UseVisualStyleBackColor = false;
            this.rdoSubSingle.CheckedChanged += new System.EventHandler(this.rdoSubSingle_CheckedChanged);
            // 
            // rdoSubValue
            // 
            this.rdoSubValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rdoSubValue.Enabled = false;
            this.rdoSubValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdoSubValue.Location = new System.Drawing.Point(2, 135);
            this.rdoSubValue.Name = "rdoSubValue";
            this.rdoSubValue.Padding = new System.Windows.Forms.Padding(2);
            this.rdoSubValue.SelectedColor = System.Drawing.Color.LightSkyBlue;
            this.rdoSubValue.Size = new System.Drawing.Size(146, 38);
            this.rdoSubValue.TabIndex = 1;
            this.rdoSubValue.Text = "Value-based";
            this.rdoSubValue.UseVisualStyleBackColor = false;
            this.rdoSubValue.CheckedChanged += new System.EventHandler(this.rdoSubValue_CheckedChanged);
            // 
            // grpRaster
            // 
            this.grpRaster.Controls.Add(this.grpImageSize);
            this.grpRaster.Controls.Add(this.rdoRasterDirectRef);
            this.grpRaster.Controls.Add(this.rdoRasterScreenshot);
            this.grpRaster.Controls.Add(this.rdoRasterCopySource);
            this.grpRaster.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpRaster.Location = new System.Drawing.Point(160, 4);
            this.grpRaster.Name = "grpRaster";
            this.grpRaster.Size = new System.Drawing.Size(544, 408);
            this.grpRaster.TabIndex = 110;
            this.grpRaster.TabStop = false;
            this.grpRaster.Text = "Image Settings";
            this.grpRaster.Visible = false;
            // 
            // grpModelAttribute
            // 
            this.grpModelAttribute.Controls.Add(this.lstModelFieldValues);
            this.grpModelAttribute.Controls.Add(this.label2);
            this.grpModelAttribute.Controls.Add(this.cboModelAttribute);
            this.grpModelAttribute.Controls.Add(this.label1);
            this.grpModelAttribute.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpModelAttribute.Location = new System.Drawing.Point(160, 4);
            this.grpModelAttribute.Name = "grpModelAttribute";
            this.grpModelAttribute.Size = new System.Drawing.Size(368, 408);
            this.grpModelAttribute.TabIndex = 111;
            this.grpModelAttribute.TabStop = false;
            this.grpModelAttribute.Text = "Model Attribute";
            this.grpModelAttribute.Visible = false;
            // 
            // lstModelFieldValues
            // 
            this.lstModelFieldValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colModelFieldValue});
            this.lstModelFieldValues.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstModelFieldValues.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstModelFieldValues.Location = new System.Drawing.Point(4, 116);
            this.lstModelFieldValues.Name = "lstModelFieldValues";
            this.lstModelFieldValues.Size = new System.Drawing.Size(348, 284);
            this.lstModelFieldValues.TabIndex = 3;
            this.lstModelFieldValues.UseCompatibleStateImageBehavior = false;
            this.lstModelFieldValues.View = System.Windows.Forms.View.Details;
            // 
            // colModelFieldValue
            // 
            this.colModelFieldValue.Width = 1000;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(8, 96);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(348, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "Values";
            // 
            // cboModelAttribute
            // 
            this.cboModelAttribute.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboModelAttribute.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboModelAttribute.FormattingEnabled = true;
            this.cboModelAttribute.Location = new System.Drawing.Point(4, 52);
            this.cboModelAttribute.Name = "cboModelAttribute";
            this.cboModelAttribute.Size = new System.Drawing.Size(180, 21);
            this.cboModelAttribute.TabIndex = 1;
            this.cboModelAttribute.SelectedIndexChanged += new System.EventHandler(this.cboModelAttribute_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(348, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select the attribute that contains the model path.";
            // 
            // grpTemplate
            // 
            this.grpTemplate.Controls.Add(this.btnBrowseTemplate);
            this.grpTemplate.Controls.Add(this.label3);
            this.grpTemplate.Controls.Add(this.btnCustomizeTemplate);
            this.grpTemplate.Controls.Add(this.lstTemplates);
            this.grpTemplate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpTemplate.Location = new System.Drawing.Point(160, 4);
            this.grpTemplate.Name = "grpTemplate";
            this.grpTemplate.Size = new System.Drawing.Size(556, 408);
            this.grpTemplate.TabIndex = 112;
            this.grpTemplate.TabStop = false;
            this.grpTemplate.Text = "Template";
            this.grpTemplate.Visible = false;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(8, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(544, 24);
            this.label3.TabIndex = 2;
            this.label3.Text = "Select a template below to use its settings, or choose Customize to alter the template for this layer only.";
            // 
            // lstTemplates
            // 
            this.lstTemplates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTemplateName,
            this.colTemplateDescription});
            this.lstTemplates.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstTemplates.FullRowSelect = true;
            this.lstTemplates.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstTemplates.HideSelection = false;
            this.lstTemplates.Location = new System.Drawing.Point(4, 48);
            this.lstTemplates.MultiSelect = false;
            this.lstTemplates.Name = "lstTemplates";
            this.lstTemplates.OwnerDraw = true;
            this.lstTemplates.Size = new System.Drawing.Size(548, 316);
            this.lstTemplates.SmallImageList = this.TemplateImageList;
            this.lstTemplates.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lstTemplates.TabIndex = 0;
            this.lstTemplates.UseCompatibleStateImageBehavior = false;
            this.lstTemplates.View = System.Windows.Forms.View.Details;
            this.lstTemplates.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.lstTemplates_DrawItem);
            this.lstTemplates.SelectedIndexChanged += new System.EventHandler(this.lstTemplates_SelectedIndexChanged);
            this.lstTemplates.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lstTemplates_DrawSubItem);
            // 
            // colTemplateName
            // 
            this.colTemplateName.Text = "Name";
            this.colTemplateName.Width = 165;
            // 
            // colTemplateDescription
            // 
            this.colTemplateDescription.Text = "Description";
            this.colTemplateDescription.Width = 351;
            // 
            // TemplateImageList
            // 
            this.TemplateImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.TemplateImageList.ImageSize = new System.Drawing.Size(48, 48);
            this.TemplateImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // btnSaveTemplate
            // 
            this.btnSaveTemplate.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnSaveTemplate.Location = new System.Drawing.Point(592, 424);
            this.btnSaveTemplate.Name = "btnSaveTemplate";
            this.btnSaveTemplate.Size = new System.Drawing.Size(111, 23);
            this.btnSaveTemplate.TabIndex = 113;
            this.btnSaveTemplate.Text = "Save Template";
            this.btnSaveTemplate.UseVisualStyleBackColor = true;
            this.btnSaveTemplate.Click += new System.EventHandler(this.btnSaveTemplate_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.BackColor = System.Drawing.SystemColors.Control;
            this.btnHelp.Image = ((System.Drawing.Image)(resources.GetObject("btnHelp.Image")));
            this.btnHelp.Location = new System.Drawing.Point(8, 419);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(28, 28);
            this.btnHelp.TabIndex = 114;
            this.btnHelp.UseVisualStyleBackColor = false;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // LayerSettingsWindow
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(716, 451);
            this.Controls.Add(this.tabFeatures);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnSaveTemplate);
            this.Controls.Add(this.grpTemplate);
            this.Controls.Add(this.pnlModels);
            this.Controls.Add(this.grpSubMethod);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.grpFieldMap);
            this.Controls.Add(this.grpRandomChoices);
            this.Controls.Add(this.grpRaster);
            this.Controls.Add(this.grpModelAttribute);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LayerSettingsWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "3D Layer Settings";
            this.tabFeatures.ResumeLayout(false);
            this.tabTop.ResumeLayout(false);
            this.grpTopShape.ResumeLayout(false);
            this.grpTopType.ResumeLayout(false);
            this.grpTopType.PerformLayout();
            this.grpTopWidth.ResumeLayout(false);
            this.grpTopWidth.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udTopWidth)).EndInit();
            this.grpTopExtrude.ResumeLayout(false);
            this.grpTopExtrude.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udTopHeight)).EndInit();
            this.grpTopMaterial.ResumeLayout(false);
            this.grpTopTextureChoice.ResumeLayout(false);
            this.grpTopTextureChoice.PerformLayout();
            this.grpTopTexPreview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pctTopTexPreview)).EndInit();
            this.tabSides.ResumeLayout(false);
            this.grpSideShape.ResumeLayout(false);
            this.grpSideType.ResumeLayout(false);
            this.grpSideType.PerformLayout();
            this.grpSideWidth.ResumeLayout(false);
            this.grpSideWidth.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udSideWidth)).EndInit();
            this.grpSideExtrude.ResumeLayout(false);
            this.grpSideExtrude.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udSideHeight)).EndInit();
            this.grpSideMaterial.ResumeLayout(false);
            this.grpSideTextureChoice.ResumeLayout(false);
            this.grpSideTextureChoice.PerformLayout();
            this.grpSideTexPreview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pctSideTexPreview)).EndInit();
            this.pnlModels.ResumeLayout(false);
            this.grpModel.ResumeLayout(false);
            this.grpModelPreview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pctModelPreview)).EndInit();
            this.grpChooseModel.ResumeLayout(false);
            this.grpChooseModel.PerformLayout();
            this.grpModelOptions.ResumeLayout(false);
            this.grpModelOffset.ResumeLayout(false);
            this.grpModelOffset.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udModelOffset)).EndInit();
            this.grpModelOrient.ResumeLayout(false);
            this.grpModelOrient.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udModelOrient)).EndInit();
            this.grpModelScale.ResumeLayout(false);
            this.grpModelScale.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udModelScale)).EndInit();
            this.grpImageSize.ResumeLayout(false);
            this.grpImageSize.PerformLayout();
            this.pnlImageSizeManual.ResumeLayout(false);
            this.pnlImageSizeManual.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udImageWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udImageHeight)).EndInit();
            this.grpRandomChoices.ResumeLayout(false);
            this.grpFieldMap.ResumeLayout(false);
            this.grpSubMethod.ResumeLayout(false);
            this.grpSubMethod.PerformLayout();
            this.grpRaster.ResumeLayout(false);
            this.grpRaster.PerformLayout();
            this.grpModelAttribute.ResumeLayout(false);
            this.grpTemplate.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
