using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

using ESRI.ArcGIS.Geodatabase;

namespace ZalroFen.MxExtension
{
  /// <summary>
  /// One set of export settings: the model placed on points (or polygon centroids), or the top and
  /// sides built from lines and polygons. Field-map and random entries are used only while
  /// UseSettings is set.
  /// </summary>
  [XmlPersist()]
  public class ExportSettings
  {
    public ExportSettings()
    {
      _top = new ExportTopSettings();
      _sides = new ExportTopSettings();
      _sides.Export = false;
      _modelOffset = new ExportOffset();
    }

    /// <summary>
    /// Deep copy: the top, sides and model offset are copied too; FieldValue is shared.
    /// </summary>
    public ExportSettings Clone()
    {
      ExportSettings copy = (ExportSettings)MemberwiseClone();
      copy._top = _top.Clone();
      copy._sides = _sides.Clone();
      copy._modelOffset = _modelOffset.Clone();
      return copy;
    }

    public double GetModelScale(IFeature f)
    {
      return _useModelScaleField ? GetFieldValue(f, _modelScaleField, _modelScale) : _modelScale;
    }

    public double GetModelOrientation(IFeature f)
    {
      return _useModelOrientationField ? GetFieldValue(f, _modelOrientationField, _modelOrientation) : _modelOrientation;
    }

    /// <summary>
    /// The feature's value of the named field as a number; defaultValue when the feature has no
    /// such field or the value is null.
    /// </summary>
    internal static double GetFieldValue(IFeature f, string field, double defaultValue)
    {
      int i = f.Fields.FindField(field);
      if (i < 0 || Convert.IsDBNull(f.get_Value(i)))
      {
        return defaultValue;
      }
      return Convert.ToDouble(f.get_Value(i));
    }

    [XmlPersist()]
    public bool UseSettings { get { return _useSettings; } set { _useSettings = value; } }

    [XmlPersist()]
    public string Name { get { return _name; } set { _name = value; } }

    [XmlPersist()]
    public bool UseCentroidOfPoly { get { return _useCentroidOfPoly; } set { _useCentroidOfPoly = value; } }

    [XmlPersist()]
    public ExportTopSettings Top { get { return _top; } set { _top = value; } }

    [XmlPersist()]
    public ExportTopSettings Sides { get { return _sides; } set { _sides = value; } }

    [XmlPersist()]
    public string ModelFile { get { return _modelFile; } set { _modelFile = value; } }

    [XmlPersist()]
    public float ModelScale { get { return _modelScale; } set { _modelScale = value; } }

    [XmlPersist()]
    public bool UseModelScaleField { get { return _useModelScaleField; } set { _useModelScaleField = value; } }

    [XmlPersist()]
    public string ModelScaleField { get { return _modelScaleField; } set { _modelScaleField = value; } }

    [XmlPersist()]
    public float ModelOrientation { get { return _modelOrientation; } set { _modelOrientation = value; } }

    [XmlPersist()]
    public bool UseModelOrientationField { get { return _useModelOrientationField; } set { _useModelOrientationField = value; } }

    [XmlPersist()]
    public string ModelOrientationField { get { return _modelOrientationField; } set { _modelOrientationField = value; } }

    [XmlPersist()]
    public ExportOffset ModelOffset { get { return _modelOffset; } set { _modelOffset = value; } }

    /// <summary>
    /// The key of this entry in the layer's settings map; ExportSettingsMap stores it.
    /// </summary>
    public object FieldValue { get { return _fieldValue; } set { _fieldValue = value; } }

    private bool _useSettings = true;
    private string _name = "";
    private bool _useCentroidOfPoly;
    private ExportTopSettings _top;
    private ExportTopSettings _sides;
    private string _modelFile = "";
    private float _modelScale = 1;
    private bool _useModelScaleField;
    private string _modelScaleField = "";
    private float _modelOrientation;
    private bool _useModelOrientationField;
    private string _modelOrientationField = "";
    private ExportOffset _modelOffset;
    private object _fieldValue;
  }

  /// <summary>
  /// Settings of the top or of the sides of a line or polygon feature.
  /// </summary>
  [XmlPersist()]
  public class ExportTopSettings
  {
    public ExportTopSettings()
    {
      _material = new ExportMaterial();
      _offset = new ExportOffset();
    }

    public ExportTopSettings Clone()
    {
      ExportTopSettings copy = (ExportTopSettings)MemberwiseClone();
      copy._material = _material.Clone();
      copy._offset = _offset.Clone();
      return copy;
    }

    public double GetHeight(IFeature f)
    {
      return _useHeightField ? ExportSettings.GetFieldValue(f, _heightField, _height) : _height;
    }

    public double GetWidth(IFeature f)
    {
      return _useWidthField ? ExportSettings.GetFieldValue(f, _widthField, _width) : _width;
    }

    [XmlPersist()]
    public bool Export { get { return _export; } set { _export = value; } }

    [XmlPersist(typeof(int))]
    public ExportSurfaceType Surface { get { return _surface; } set { _surface = value; } }

    [XmlPersist()]
    public ExportMaterial Material { get { return _material; } set { _material = value; } }

    [XmlPersist()]
    public ExportOffset Offset { get { return _offset; } set { _offset = value; } }

    [XmlPersist()]
    public float Height { get { return _height; } set { _height = value; } }

    [XmlPersist()]
    public bool UseHeightField { get { return _useHeightField; } set { _useHeightField = value; } }

    [XmlPersist()]
    public string HeightField { get { return _heightField; } set { _heightField = value; } }

    [XmlPersist()]
    public float Width { get { return _width; } set { _width = value; } }

    [XmlPersist()]
    public bool UseWidthField { get { return _useWidthField; } set { _useWidthField = value; } }

    [XmlPersist()]
    public string WidthField { get { return _widthField; } set { _widthField = value; } }

    private bool _export = true;
    private ExportSurfaceType _surface = ExportSurfaceType.Conform;
    private ExportMaterial _material;
    private ExportOffset _offset;
    private float _height;
    private bool _useHeightField;
    private string _heightField = "";
    private float _width = 1;
    private bool _useWidthField;
    private string _widthField = "";
  }

  /// <summary>
  /// A plain colour, or a texture from a library material laid out by TextureSettings.
  /// </summary>
  [XmlPersist()]
  public class ExportMaterial
  {
    public ExportMaterial()
    {
      _textureSettings = new ExportTextureSettings();
    }

    public ExportMaterial Clone()
    {
      ExportMaterial copy = new ExportMaterial();
      CopyTo(copy);
      return copy;
    }

    /// <summary>
    /// Copies every setting into dest; the library material and texture settings are copied, not
    /// shared.
    /// </summary>
    public void CopyTo(ExportMaterial dest)
    {
      dest.Name = _name;
      dest.MaterialType = _materialType;
      dest.Color = _color;
      dest.LibraryMaterial = (_libraryMaterial == null) ? null : _libraryMaterial.Clone();
      dest.TextureSettings = _textureSettings.Clone();
    }

    /// <summary>
    /// The library material's image (its large thumbnail), or null without a library material.
    /// </summary>
    public Image GetImage()
    {
      if (_libraryMaterial == null || _libraryMaterial.Empty)
      {
        return null;
      }
      return _libraryMaterial.LargeThumbnail;
    }

    /// <summary>
    /// The texture laid over width by height pixels: stretched over the whole preview, or tiled
    /// with one tile of the texture size times the zoom in pixels. Null without an image.
    /// </summary>
    public Image MakePreview(float zoomX, float zoomY, int width, int height)
    {
      Image image = GetImage();
      if (image == null)
      {
        return null;
      }
      float tileWidth = (_textureSettings.XScaleMode == ExportTextureMode.Stretch) ? width : Math.Max(1f, (float)_textureSettings.Width * zoomX);
      float tileHeight = (_textureSettings.YScaleMode == ExportTextureMode.Stretch) ? height : Math.Max(1f, (float)_textureSettings.Height * zoomY);
      Bitmap preview = new Bitmap(width, height);
      Graphics g = Graphics.FromImage(preview);
      for (float x = 0; x < width; x += tileWidth)
      {
        for (float y = 0; y < height; y += tileHeight)
        {
          g.DrawImage(image, x, y, tileWidth, tileHeight);
        }
      }
      g.Dispose();
      return preview;
    }

    /// <summary>
    /// The texture image scaled to the size for a texture material that has one, else a swatch of
    /// the colour.
    /// </summary>
    public Image GetThumbnail(int width, int height)
    {
      Image image = GetImage();
      if (_materialType == ExportMaterialType.Texture && image != null)
      {
        return ImageUtil.ResizeImage(image, width, height);
      }
      return ImageUtil.CreateSolidImage(width, height, _color);
    }

    /// <summary>
    /// Set for each export by ExportLayer.SetMaterialNames, so it is not saved.
    /// </summary>
    public string Name { get { return _name; } set { _name = value; } }

    [XmlPersist(typeof(int))]
    public ExportMaterialType MaterialType { get { return _materialType; } set { _materialType = value; } }

    [XmlPersist()]
    public Color Color { get { return _color; } set { _color = value; } }

    [XmlPersist()]
    public LibraryMaterial LibraryMaterial { get { return _libraryMaterial; } set { _libraryMaterial = value; } }

    [XmlPersist()]
    public ExportTextureSettings TextureSettings { get { return _textureSettings; } set { _textureSettings = value; } }

    private string _name = "";
    private ExportMaterialType _materialType = ExportMaterialType.Color;
    private Color _color = Color.Gray;
    private LibraryMaterial _libraryMaterial;
    private ExportTextureSettings _textureSettings;
  }

  /// <summary>
  /// How a texture is laid over a surface. Width and Height are the size of one tile in Unit.
  /// </summary>
  [XmlPersist()]
  public class ExportTextureSettings
  {
    public ExportTextureSettings Clone()
    {
      return (ExportTextureSettings)MemberwiseClone();
    }

    [XmlPersist(typeof(int))]
    public ExportTextureMode XScaleMode { get { return _xScaleMode; } set { _xScaleMode = value; } }

    [XmlPersist(typeof(int))]
    public ExportTextureMode YScaleMode { get { return _yScaleMode; } set { _yScaleMode = value; } }

    [XmlPersist(typeof(int))]
    public ExportTextureUnit Unit { get { return _unit; } set { _unit = value; } }

    [XmlPersist()]
    public double Width { get { return _width; } set { _width = value; } }

    [XmlPersist()]
    public double Height { get { return _height; } set { _height = value; } }

    [XmlPersist()]
    public bool LockRatio { get { return _lockRatio; } set { _lockRatio = value; } }

    private ExportTextureMode _xScaleMode = ExportTextureMode.Stretch;
    private ExportTextureMode _yScaleMode = ExportTextureMode.Stretch;
    private ExportTextureUnit _unit = ExportTextureUnit.Feet;
    private double _width = 10;
    private double _height = 10;
    private bool _lockRatio = true;
  }

  /// <summary>
  /// An offset added to placed models; Z may come from a field of the feature.
  /// </summary>
  [XmlPersist()]
  public class ExportOffset
  {
    public ExportOffset Clone()
    {
      return (ExportOffset)MemberwiseClone();
    }

    public Vector3 GetOffset(IFeature f)
    {
      return new Vector3(_x, _y, _useZField ? ExportSettings.GetFieldValue(f, _zField, _z) : _z);
    }

    [XmlPersist()]
    public double X { get { return _x; } set { _x = value; } }

    [XmlPersist()]
    public double Y { get { return _y; } set { _y = value; } }

    [XmlPersist()]
    public double Z { get { return _z; } set { _z = value; } }

    [XmlPersist()]
    public bool UseZField { get { return _useZField; } set { _useZField = value; } }

    [XmlPersist()]
    public string ZField { get { return _zField; } set { _zField = value; } }

    private double _x;
    private double _y;
    private double _z;
    private bool _useZField;
    private string _zField = "";
  }

  /// <summary>
  /// The random choices of a layer, each settings object at most once.
  /// </summary>
  public class ExportSettingsList : UniqueList<ExportSettings>
  {
    public ExportSettingsList Clone()
    {
      ExportSettingsList copy = new ExportSettingsList();
      foreach (ExportSettings settings in this)
      {
        copy.Add(settings.Clone());
      }
      return copy;
    }
  }

  /// <summary>
  /// Settings by attribute value of the layer's map field. Saved as one Entry element per key,
  /// with the key's text and type in attributes, since the serializer cannot restore object keys.
  /// </summary>
  public class ExportSettingsMap : Dictionary<object, ExportSettings>, IPersistXml
  {
    public ExportSettingsMap Clone()
    {
      ExportSettingsMap copy = new ExportSettingsMap();
      foreach (KeyValuePair<object, ExportSettings> entry in this)
      {
        copy[entry.Key] = entry.Value.Clone();
      }
      return copy;
    }

    public void Save(XmlWriter writer)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(ExportSettings));
      foreach (KeyValuePair<object, ExportSettings> entry in this)
      {
        writer.WriteStartElement("Entry");
        writer.WriteAttributeString("type", entry.Key.GetType().FullName);
        writer.WriteAttributeString("key", Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
        serializer.Serialize(writer, entry.Value);
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Replaces the entries with the Entry elements from the reader's position to its end; each
    /// loaded settings object gets its key as FieldValue.
    /// </summary>
    public void Load(XmlReader reader)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(ExportSettings));
      Clear();
      while (!reader.EOF)
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          Type type = Type.GetType(reader.GetAttribute("type"));
          string text = reader.GetAttribute("key");
          object key = (type == typeof(Guid)) ? new Guid(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
          ExportSettings settings = (ExportSettings)serializer.Deserialize(reader);
          settings.FieldValue = key;
          this[key] = settings;
        }
        reader.Read();
      }
    }
  }
}
