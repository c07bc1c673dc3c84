/*
 * Holds the export configuration for one map layer and chooses the settings to use for each
 * feature during export. The constructor and the Layer setter cache the feature class geometry
 * type, and the constructor picks a default ExportType from ShapeType: Image for null geometry,
 * which covers any layer that is not a feature layer, and Single for point, multipoint, polyline,
 * polygon and line. ExportType then selects the live store: the single _settings, the field-value
 * map _settingsMap, or the _randomChoices list. GetSettings, GetModelFile, GetAllActiveSettings,
 * HasSides and GetThumbnail all branch on it, and Clean empties whichever stores it leaves unused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

#region // Using statements for ESRI DLLs
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
#endregion

namespace ZalroFen.MxExtension
{
  [XmlPersist()]
  public class ExportLayer
  {
    /// <summary>
    /// Key in _settingsMap that GetSettings falls back to when a record's value is null, the field
    /// is absent or the value is unmapped. The field is static and writable, so assigning it
    /// changes the fallback key for every instance.
    /// </summary>
    public static string AllOtherValues = "(All other values)";

    #region COMMON

    #region Constructor

    /// <summary>
    /// With no layer, Name and ID return their stored fields and ExportType keeps its default
    /// value.
    /// </summary>
    public ExportLayer()
      : this(null)
    {
    }

    public ExportLayer(ILayer layer)
	{
        _settings = new ExportSettings();
        _settingsMap = new ExportSettingsMap();
        _randomChoices = new ExportSettingsList();
        _name = "";
        _id = 0;
        _layer = layer;

        // Caches the geometry type so ShapeType can still answer if the feature class later reads
        // as null.
        if ((_layer is IFeatureLayer) && ((_layer as IFeatureLayer).FeatureClass != null))
        {
            _shapeType = (_layer as IFeatureLayer).FeatureClass.ShapeType;
        }

        if (_layer != null)
        {
            // Shape types outside the listed cases keep ExportType at its default.
            switch (ShapeType)
            {
                case esriGeometryType.esriGeometryNull:
                    {
                        _exportType = ExportType.Image;
                    }
                    break;
                case esriGeometryType.esriGeometryPoint:
                case esriGeometryType.esriGeometryMultipoint:
                case esriGeometryType.esriGeometryPolyline:
                case esriGeometryType.esriGeometryPolygon:
                case esriGeometryType.esriGeometryLine:
                    {
                        _exportType = ExportType.Single;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Builds a new instance over the same layer and copies each setting. The settings, the map and
    /// the random list are given their own Clone() results rather than shared references, and the
    /// new instance gets its own random generator.
    /// </summary>
    public ExportLayer Clone()
    {
      ExportLayer copy = new ExportLayer(_layer);

      // The ShapeType setter writes only the cache; while the layer has a feature class, the
      // getter still reports the live type.
      copy.ShapeType = this._shapeType;
      copy.Export = this.Export;
      copy.ExportType = this.ExportType;
      copy.ImageSize = this.ImageSize;
      copy.ImageType = this.ImageType;
      copy.Layer = this.Layer;
      copy.ID = this.ID;
      copy.ModelField = this.ModelField;
      copy.Name = this.Name;
      copy.Priority = this.Priority;
      copy.RandomChoices = this.RandomChoices.Clone();
      copy.Settings = this.Settings.Clone();
      copy.SettingsMap = this.SettingsMap.Clone();
      copy.SettingsMapField = this.SettingsMapField;
      copy.SharedModelSettings = this.SharedModelSettings;
      copy.SharedSideSettings = this.SharedSideSettings;
      copy.SharedTopSettings = this.SharedTopSettings;
      copy.UseLayerAspectRatio = this.UseLayerAspectRatio;
      copy.UseRasterSize = this.UseRasterSize;

      copy.Template = this.Template;
      copy.UseCentroidOfPoly = this.UseCentroidOfPoly;

      return copy;
    }
    #endregion

    /// <summary>
    /// Keeps only the store that the current ExportType reads. FieldMap keeps the map and clears
    /// the random list, Random does the reverse, and every other type clears both; _settings is
    /// never cleared.
    /// </summary>
    public void Clean()
    {
        bool doFieldMap = true;
        bool doRandom = true;

        switch (_exportType)
        {
            case ExportType.FieldMap:
                doFieldMap = false;
                break;
            case ExportType.Random:
                doRandom = false;
                break;
        }

        if (doFieldMap)
        {
            _settingsMap.Clear();
        }
        if (doRandom)
        {
            _randomChoices.Clear();
        }
    }

    /// <summary>
    /// Collects what the current type can hand out: one entry for Single, every map value for
    /// FieldMap, all random choices for Random, and an empty list for Image, ModelAttribute or any
    /// other type.
    /// </summary>
    public ExportSettingsList GetAllActiveSettings()
    {
      ExportSettingsList settingsList = new ExportSettingsList();

      if (_exportType == ExportType.Single)
      {
        settingsList.Add(_settings);
      }
      else if (_exportType == ExportType.FieldMap)
      {
        foreach (ExportSettings settings in _settingsMap.Values)
        {
          settingsList.Add(settings);
        }
      }
      else if (_exportType == ExportType.Random)
      {
        settingsList.AddRange(_randomChoices);
      }

      return settingsList;
    }

    /// <summary>
    /// Resolves the settings for one record. Single and Image always return _settings. For
    /// FieldMap, a record whose mapped field holds 3 returns _settingsMap[3] when that key exists.
    /// For Random, the pick is made again on every call, so the same record can get different
    /// settings each time.
    /// </summary>
    public ExportSettings GetSettings(IRow record)
    {
      if ((_exportType == ExportType.Single) || (_exportType == ExportType.Image))
      {
        return _settings;
      }
      else if (_exportType == ExportType.FieldMap)
      {
        // FindField returns -1 for an unknown field name, which skips straight to the
        // AllOtherValues fallback.
        int i = record.Fields.FindField(_settingsMapField);
        if (i >= 0)
        {
          object key = record.get_Value(i);
          // A null field value is never used as a key and goes to the fallback instead.
          if (System.Convert.IsDBNull(key) == false)
          {
            if (_settingsMap.ContainsKey(key))
            {
              return _settingsMap[key];
            }
          }
        }

        // Without an AllOtherValues entry, control falls through to _settings at the end of the
        // method.
        if (_settingsMap.ContainsKey(AllOtherValues))
        {
          return _settingsMap[AllOtherValues];
        }
      }
      else if (_exportType == ExportType.Random)
      {
        if (_randomChoices.Count > 0)
        {
          // Next excludes its upper bound, so with 3 choices i is 0, 1 or 2 and every choice is
          // equally likely.
          int i = _rand.Next(0, _randomChoices.Count);
          return _randomChoices[i];
        }
      }

      // This also covers an empty random list and types with no branch above, such as
      // ModelAttribute.
      return _settings;
    }

    /// <summary>
    /// For ModelAttribute the model path is the record's ModelField value converted to text, and
    /// _settings.ModelFile is used only when that field is missing. Other types take ModelFile from
    /// whichever settings GetSettings picks, so under Random the result can differ between calls.
    /// </summary>
    public string GetModelFile(IRow record)
    {
      if (_exportType == ExportType.ModelAttribute)
      {
        int i = record.Fields.FindField(_modelField);
        if (i >= 0)
        {
          return System.Convert.ToString(record.get_Value(i));
        }

        //{Default for model-attribute is settings}
        return _settings.ModelFile;
      }
      else
      {
        ExportSettings settings = GetSettings(record);
        return settings.ModelFile;
      }
    }

    /// <summary>
    /// Copies the groups chosen by the SharedModel, SharedSide and SharedTop flags from srcSettings
    /// into every random choice and every field-map entry; _settings itself is not written.
    /// </summary>
    public void ApplySharedSettings(ExportSettings srcSettings)
    {
      foreach (ExportSettings settings in _randomChoices)
      {
        ApplySharedSettings(srcSettings, settings);
      }
      foreach (ExportSettings settings in _settingsMap.Values)
      {
        ApplySharedSettings(srcSettings, settings);
      }
    }

    /// <summary>
    /// Copies the model group whatever SharedModelSettings says.
    /// </summary>
    public void ApplySharedModelSettings(ExportSettings srcSettings)
    {
      foreach (ExportSettings settings in _randomChoices)
      {
        ApplySharedModelSettings(srcSettings, settings);
      }
      foreach (ExportSettings settings in _settingsMap.Values)
      {
        ApplySharedModelSettings(srcSettings, settings);
      }
    }

    public void ApplySharedTopSettings(ExportSettings srcSettings)
    {
      foreach (ExportSettings settings in _randomChoices)
      {
        ApplySharedTopSettings(srcSettings.Top, settings.Top);
      }
      foreach (ExportSettings settings in _settingsMap.Values)
      {
        ApplySharedTopSettings(srcSettings.Top, settings.Top);
      }
    }

    /// <summary>
    /// Side values go through the top copier because both groups are ExportTopSettings.
    /// </summary>
    public void ApplySharedSideSettings(ExportSettings srcSettings)
    {
      foreach (ExportSettings settings in _randomChoices)
      {
        ApplySharedTopSettings(srcSettings.Sides, settings.Sides);
      }
      foreach (ExportSettings settings in _settingsMap.Values)
      {
        ApplySharedTopSettings(srcSettings.Sides, settings.Sides);
      }
    }

    /// <summary>
    /// Each flag adds its group independently; with all three flags false, nothing is copied.
    /// </summary>
    private void ApplySharedSettings(ExportSettings src, ExportSettings dest)
    {
      if (_sharedModelSettings)
      {
        ApplySharedModelSettings(src, dest);
      }
      if (_sharedSideSettings)
      {
        ApplySharedTopSettings(src.Sides, dest.Sides);
      }
      if (_sharedTopSettings)
      {
        ApplySharedTopSettings(src.Top, dest.Top);
      }
    }

    private void ApplySharedModelSettings(ExportSettings src, ExportSettings dest)
    {
      // The offset receives a Clone() instead of the source's reference; the remaining values are
      // assigned directly.
      dest.ModelOffset = src.ModelOffset.Clone();
      dest.ModelOrientation = src.ModelOrientation;
      dest.ModelOrientationField = src.ModelOrientationField;
      dest.ModelScale = src.ModelScale;
      dest.ModelScaleField = src.ModelScaleField;
      dest.UseModelOrientationField = src.UseModelOrientationField;
      dest.UseModelScaleField = src.UseModelScaleField;
    }

    /// <summary>
    /// Material is not copied, so each entry keeps its own material, which SetMaterialNames later
    /// names per entry.
    /// </summary>
    private void ApplySharedTopSettings(ExportTopSettings src, ExportTopSettings dest)
    {
      dest.Export = src.Export;
      dest.Height = src.Height;
      dest.HeightField = src.HeightField;
      dest.Offset = src.Offset.Clone();
      dest.Surface = src.Surface;
      dest.UseHeightField = src.UseHeightField;
      dest.UseWidthField = src.UseWidthField;
      dest.Width = src.Width;
      dest.WidthField = src.WidthField;
    }

    /// <summary>
    /// Names the side and top materials of each active entry from baseName, the layer name and a
    /// running index, then passes the result through Util.GetValidMaterialName. For example,
    /// baseName "Scene", layer "Roads" and the second entry give "Scene_Roads_1_Sides" and
    /// "Scene_Roads_1_Top" before that call.
    /// </summary>
    public void SetMaterialNames(string baseName)
    {
      int num = 0;
      foreach (ExportSettings eset in GetAllActiveSettings())
      {
        eset.Sides.Material.Name = Util.GetValidMaterialName(String.Format("{0}_{1}_{2}_Sides",
                                                             baseName, Name, num));
        eset.Top.Material.Name = Util.GetValidMaterialName(String.Format("{0}_{1}_{2}_Top",
                                                           baseName, Name, num));
        num++;
      }
    }

    /// <summary>
    /// For Single, the side flag of _settings decides alone and UseSettings is not consulted. For
    /// Random and FieldMap, one entry with both UseSettings and Sides.Export set is enough. Image
    /// and other types report false.
    /// </summary>
    public bool HasSides()
    {
        if (_exportType == ExportType.Single)
        {
            return _settings.Sides.Export;
        }
        else if (_exportType == ExportType.Random)
        {
            foreach (ExportSettings eset in _randomChoices)
            {
                if ((eset.UseSettings) && (eset.Sides.Export))
                {
                    return true;
                }
            }
        }
        else if (_exportType == ExportType.FieldMap)
        {
            foreach (ExportSettings eset in _settingsMap.Values)
            {
                if ((eset.UseSettings) && (eset.Sides.Export))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// While a layer is attached, the ID is read from Export3DLayerExt each time, and the setter
    /// only changes the value returned when no layer is attached.
    /// </summary>
    [XmlPersist()]
    public uint ID
    {
        get
        {
            if (_layer == null)
            {
                return _id;
            }
            return Export3DLayerExt.GetLayerID(_layer);
        }
        set
        {
            _id = value;
        }
    }

    /// <summary>
    /// As with ID, an attached layer's own name wins, and the stored name is returned only while
    /// the layer is null.
    /// </summary>
    [XmlPersist()]
    public string Name
    {
      get
      {
        if (_layer == null)
        {
          return _name;
        }
        else
        {
          return _layer.Name;
        }
      }
      set { _name = value; }
    }

    [XmlPersist()]
    public bool Export
    {
      [DebuggerStepThrough]
      get { return _export; }
      [DebuggerStepThrough]
      set { _export = value; }
    }

    [XmlPersist()]
    public bool SharedModelSettings
    {
      [DebuggerStepThrough]
      get { return _sharedModelSettings; }
      [DebuggerStepThrough]
      set { _sharedModelSettings = value; }
    }

    [XmlPersist()]
    public bool SharedTopSettings
    {
      [DebuggerStepThrough]
      get { return _sharedTopSettings; }
      [DebuggerStepThrough]
      set { _sharedTopSettings = value; }
    }

    [XmlPersist()]
    public bool SharedSideSettings
    {
      [DebuggerStepThrough]
      get { return _sharedSideSettings; }
      [DebuggerStepThrough]
      set { _sharedSideSettings = value; }
    }

    [XmlPersist()]
    public double Priority
    {
      [DebuggerStepThrough]
      get { return _priority; }
      [DebuggerStepThrough]
      set { _priority = value; }
    }

    [XmlPersist(typeof(int))]
    public ExportType ExportType
    {
      [DebuggerStepThrough]
      get { return _exportType; }
      [DebuggerStepThrough]
      set { _exportType = value; }
    }

    [XmlPersist()]
    public ExportSettings Settings
    {
      [DebuggerStepThrough]
      get { return _settings; }
      [DebuggerStepThrough]
      set { _settings = value; }
    }

    [XmlPersist()]
    public ExportSettingsMap SettingsMap
    {
      [DebuggerStepThrough]
      get { return _settingsMap; }
      [DebuggerStepThrough]
      set { _settingsMap = value; }
    }

    [XmlPersist()]
    public string SettingsMapField
    {
      [DebuggerStepThrough]
      get { return _settingsMapField; }
      [DebuggerStepThrough]
      set { _settingsMapField = value; }
    }

    [XmlPersist()]
    public bool UseCentroidOfPoly
    {
      [DebuggerStepThrough]
      get { return _useCentroidOfPoly; }
      [DebuggerStepThrough]
      set { _useCentroidOfPoly = value; }
    }

    /// <summary>
    /// Converts text to the type of the settings-map field through Util.Parse; the result is null
    /// when that field cannot be found.
    /// </summary>
    public object GetSettingsMapValue(string strValue)
    {
        object value = null;

        IField f = GetSettingsMapField();
        if (f != null)
        {
            value = Util.Parse(strValue, f.Type);
        }
        return value;
    }

    /// <summary>
    /// Requires the layer to implement ITable, because otherwise the as-cast yields null and
    /// FindField throws; an unknown field name returns null.
    /// </summary>
    public IField GetSettingsMapField()
    {
        IField f = null;
        int i = (_layer as ITable).FindField(_settingsMapField);
        if (i >= 0)
        {
            f = (_layer as ITable).Fields.get_Field(i);
        }

        return f;
    }

    [XmlPersist()]
    public ExportSettingsList RandomChoices
    {
      [DebuggerStepThrough]
      get { return _randomChoices; }
      [DebuggerStepThrough]
      set { _randomChoices = value; }
    }

    [XmlPersist()]
    public string ModelField
    {
      [DebuggerStepThrough]
      get { return _modelField; }
      [DebuggerStepThrough]
      set { _modelField = value; }
    }

    [XmlPersist()]
    public string Template
    {
      [DebuggerStepThrough]
      get { return _template; }
      [DebuggerStepThrough]
      set { _template = value; }
    }

    /// <summary>
    /// Previews the first settings of the current type: the first enumerated map entry, the first
    /// random choice or _settings. Top material is preferred over side material. With neither
    /// exported, with no settings, or with Image or another type, it returns a fully transparent
    /// bitmap of the requested size.
    /// </summary>
    public Image GetThumbnail(int width, int height)
    {
      ExportSettings settings = null;
      if (_exportType == ExportType.FieldMap)
      {
        foreach (object key in _settingsMap.Keys)
        {
          settings = _settingsMap[key];
          break;
        }
      }
      else if (_exportType == ExportType.Random)
      {
        if (_randomChoices.Count > 0)
        {
          settings = _randomChoices[0];
        }
      }
      else if (_exportType == ExportType.Single)
      {
        settings = _settings;
      }

      if (settings != null)
      {
        if (settings.Top.Export)
        {
          return settings.Top.Material.GetThumbnail(width, height);
        }
        else if (settings.Sides.Export)
        {
          return settings.Sides.Material.GetThumbnail(width, height);
        }
      }
      Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
      Graphics g = Graphics.FromImage(bmp);
      // Alpha 0 makes the fill fully transparent, so the placeholder draws as blank.
      using (SolidBrush brush = new SolidBrush(Color.FromArgb(0, 255, 255, 255)))
        g.FillRectangle(brush, 0, 0, width, height);
      g.Dispose();
      return bmp;
    }

    public ILayer Layer
    {
        [DebuggerStepThrough]
        get { return _layer; }
        // Refreshes the cached geometry type but, unlike the constructor, leaves ExportType
        // unchanged.
        set
        {
            _layer = value;
            if ((_layer is IFeatureLayer) && ((_layer as IFeatureLayer).FeatureClass != null))
            {
                _shapeType = (_layer as IFeatureLayer).FeatureClass.ShapeType;
            }
        }
    }

    /// <summary>
    /// A null layer and any non-feature layer report null geometry; a feature layer without a
    /// feature class falls back to the cached type.
    /// </summary>
    public esriGeometryType ShapeType
    {
      get
      {
          if (_layer is IFeatureLayer)
          {
              IFeatureLayer fl = _layer as IFeatureLayer;
              if (fl.FeatureClass == null)
              {
                  return _shapeType;
              }
              return fl.FeatureClass.ShapeType;
          }
          else
          {
              return esriGeometryType.esriGeometryNull;
          }
      }
      set { _shapeType = value; }
    }

    /// <summary>
    /// Joins the workspace path and the dataset name, adding .shp only for the shapefile category.
    /// For example, workspace "data" and shapefile "roads" give data\roads.shp. Other categories
    /// get no extension, and layers that are not data layers get an empty string.
    /// </summary>
    public string SourcePath
    {
      get
      {
        string path = "";
        if (_layer is IDataLayer)
        {
          IDataLayer dataLayer = _layer as IDataLayer;
          IDatasetName dsName = dataLayer.DataSourceName as IDatasetName;
          string ext = "";
          switch (dsName.Category)
          {
            case "Shapefile Feature Class":
              ext = ".shp";
              break;
          }
          path = Path.Combine(dsName.WorkspaceName.PathName, dsName.Name + ext);
        }
        return path;
      }
    }

    /// <summary>
    /// Projects the layer extent from the layer's projected system into coords through Projection;
    /// a layer that is not an IGeoDataset gets a default BoundingBox.
    /// </summary>
    public BoundingBox GetBounds(IProjectedCoordinateSystem coords)
    {
      BoundingBox bounds;
      ILayer layer = this.Layer;

      if (layer is IGeoDataset)
      {
        IGeoDataset geoDS = layer as IGeoDataset;
        Projection p = new Projection(geoDS.SpatialReference as IProjectedCoordinateSystem, coords);
        bounds = p.Project(new BoundingBox(geoDS.Extent));
      }
      else
      {
          bounds = new BoundingBox();
      }

      return bounds;
    }

    /// <summary>
    /// Uses the same projection as GetBounds but returns an envelope, or null for a layer that is
    /// not a geodataset.
    /// </summary>
    public IEnvelope GetExtent(IProjectedCoordinateSystem coords)
    {
        ILayer layer = this.Layer;
        IEnvelope bounds;
        if (layer is IGeoDataset)
        {
            IGeoDataset geoDS = layer as IGeoDataset;
            Projection p = new Projection(geoDS.SpatialReference as IProjectedCoordinateSystem, coords);
            bounds = p.Project(geoDS.Extent);
        }
        else
        {
            bounds = null;
        }

        return bounds;
    }

    /// <summary>
    /// Returns null both for layers that are not geodatasets and for spatial references that are
    /// not projected.
    /// </summary>
    public IProjectedCoordinateSystem GetCoordinateSystem()
    {
      if (_layer is IGeoDataset)
      {
        return (_layer as IGeoDataset).SpatialReference as IProjectedCoordinateSystem;
      }

      return null;
    }
    #endregion

    #region FOR ExportType.Image
    [XmlPersist(typeof(int))]
    public ExportImageType ImageType
    {
      [DebuggerStepThrough]
      get { return _imageType; }
      [DebuggerStepThrough]
      set { _imageType = value; }
    }

    [XmlPersist()]
    public Size ImageSize
    {
      [DebuggerStepThrough]
      get { return _imageSize; }
      [DebuggerStepThrough]
      set { _imageSize = value; }
    }

    [XmlPersist()]
    public bool UseRasterSize
    {
      [DebuggerStepThrough]
      get { return _useRasterSize; }
      [DebuggerStepThrough]
      set { _useRasterSize = value; }
    }

    [XmlPersist()]
    public bool UseLayerAspectRatio
    {
      [DebuggerStepThrough]
      get { return _useLayerRatio; }
      [DebuggerStepThrough]
      set { _useLayerRatio = value; }
    }
    #endregion
    #region Private

    private ILayer _layer;
    private uint _id;
    private string _name;
    private bool _export;

    /// <summary>
    /// Default output size of 512 by 512 for Image exports.
    /// </summary>
    private Size _imageSize = new Size(512, 512);

    private ExportSettings _settings;
    private ExportSettingsMap _settingsMap;
    private ExportSettingsList _randomChoices;
    private string _template = "";

    private ExportType _exportType;
    private ExportImageType _imageType;

    /// <summary>
    /// Persisted as an int; ShapeType returns it only for a feature layer whose feature class is
    /// null.
    /// </summary>
    [XmlPersist(typeof(int))]
    private esriGeometryType _shapeType;
    private double _priority;

    private string _settingsMapField = "";
    private string _modelField = "";

    private bool _useRasterSize = true;
    private bool _useLayerRatio = true;
    /// <summary>
    /// All three sharing flags start true, so ApplySharedSettings copies the model, side and top
    /// groups unless they are turned off.
    /// </summary>
    private bool _sharedModelSettings = true;
    private bool _sharedTopSettings = true;
    private bool _sharedSideSettings = true;

    /// <summary>
    /// One generator per instance serves the random picks in GetSettings; it is neither persisted
    /// nor copied by Clone.
    /// </summary>
    private Random _rand = new Random();

    private bool _useCentroidOfPoly;
    #endregion
  }
}
