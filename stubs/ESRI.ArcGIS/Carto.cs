// Stand-in for the GIS host's API (Carto), written from the add-in's callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
  public enum esriViewDrawPhase
  {
    esriViewGeography = 2,
    esriViewGeoSelection = 4,
    esriViewForeground = 32
  }

  public interface ILayer
  {
    string Name { get; set; }
    bool Visible { get; set; }
    void Draw(esriDrawPhase DrawPhase, IDisplay Display, ITrackCancel TrackCancel);
  }

  public interface IFeatureLayer : ILayer
  {
    IFeatureClass FeatureClass { get; set; }
    string DisplayField { get; set; }
    IFeatureCursor Search(IQueryFilter queryFilter, bool recycling);
  }

  public interface IFeatureSelection
  {
    ISelectionSet SelectionSet { get; set; }
    void Clear();
  }

  public interface IHotlinkContainer
  {
    string HotlinkField { get; set; }
  }

  public interface ILayerExtensions
  {
    int ExtensionCount { get; }
    object get_Extension(int Index);
    void AddExtension(object ext);
    void RemoveExtension(int Index);
  }

  [Guid("6CA416B1-E160-11D2-9F4E-00C04F6BC78E")]
  public interface IDataLayer
  {
    IName DataSourceName { get; set; }
  }

  public interface IRasterLayer : ILayer
  {
    IRaster Raster { get; }
  }

  public interface ITinLayer : ILayer
  {
    ITin Dataset { get; set; }
  }

  public interface ITableDefinition
  {
    string DefinitionExpression { get; set; }
  }

  public interface IEnumLayer
  {
    ILayer Next();
    void Reset();
  }

  public interface IMap
  {
    string Name { get; set; }
    int LayerCount { get; }
    esriUnits MapUnits { get; set; }
    ISpatialReference SpatialReference { get; set; }
    ILayer get_Layer(int Index);
    IEnumLayer get_Layers(UID uid, bool recursive);
  }

  public interface IMaps
  {
    int Count { get; }

    [IndexerName("ItemIndexer")]
    IMap this[int Index] { get; }

    IMap get_Item(int Index);
  }

  public interface IActiveView
  {
    IScreenDisplay ScreenDisplay { get; }
    IEnvelope Extent { get; set; }
    IEnvelope FullExtent { get; set; }
    IMap FocusMap { get; set; }
    void Refresh();
    void ContentsChanged();
    void PartialRefresh(esriViewDrawPhase phase, object data, IEnvelope envelope);
  }

  public delegate void IActiveViewEvents_ContentsChangedEventHandler();

  public delegate void IActiveViewEvents_FocusMapChangedEventHandler();

  public delegate void IActiveViewEvents_SelectionChangedEventHandler();

  public delegate void IActiveViewEvents_ItemAddedEventHandler(object Item);

  public delegate void IActiveViewEvents_AfterDrawEventHandler(IDisplay Display, esriViewDrawPhase phase);

  public interface IActiveViewEvents_Event
  {
    event IActiveViewEvents_ContentsChangedEventHandler ContentsChanged;
    event IActiveViewEvents_FocusMapChangedEventHandler FocusMapChanged;
    event IActiveViewEvents_SelectionChangedEventHandler SelectionChanged;
    event IActiveViewEvents_ItemAddedEventHandler ItemAdded;
    event IActiveViewEvents_AfterDrawEventHandler AfterDraw;
  }

  public class EnumLayerClass : IEnumLayer
  {
    private readonly List<ILayer> _layers;
    private int _next;

    internal EnumLayerClass(IEnumerable<ILayer> layers)
    {
      _layers = layers.ToList();
    }

    public ILayer Next()
    {
      return _next < _layers.Count ? _layers[_next++] : null;
    }

    public void Reset()
    {
      _next = 0;
    }
  }

  // A layer over one data file, with the layer extensions the host persists with it.
  public abstract class LayerClass : ILayer, IGeoDataset, IDataLayer, ILayerExtensions
  {
    private readonly List<object> _extensions = new List<object>();

    protected LayerClass(string dataPath, string category, string datasetName)
    {
      DataPath = dataPath;
      Name = System.IO.Path.GetFileNameWithoutExtension(dataPath);
      Visible = true;
      DataSourceName = new DatasetNameClass
      {
        Name = datasetName,
        Category = category,
        WorkspaceName = new WorkspaceNameClass { PathName = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(dataPath)), Type = esriWorkspaceType.esriFileSystemWorkspace }
      };
    }

    public string DataPath { get; private set; }
    public string Name { get; set; }
    public bool Visible { get; set; }
    public IName DataSourceName { get; set; }
    public abstract ISpatialReference SpatialReference { get; }
    public abstract IEnvelope Extent { get; }

    public int ExtensionCount
    {
      get { return _extensions.Count; }
    }

    public object get_Extension(int Index)
    {
      return _extensions[Index];
    }

    public void AddExtension(object ext)
    {
      _extensions.Add(ext);
    }

    public void RemoveExtension(int Index)
    {
      _extensions.RemoveAt(Index);
    }

    // The geography phase draws the layer on the display's surface over its visible bounds.
    public void Draw(esriDrawPhase DrawPhase, IDisplay Display, ITrackCancel TrackCancel)
    {
      // Display must be this stub's SimpleDisplayClass carrying a DisplayTransformationClass, or
      // the casts throw; the library's layers draw through any IDisplay.
      if (DrawPhase == esriDrawPhase.esriDPGeography)
      {
        DisplayTransformationClass transform = (DisplayTransformationClass)Display.DisplayTransformation;
        LayerRenderer.Draw(((SimpleDisplayClass)Display).Graphics, this, transform.VisibleBounds, transform.Frame);
      }
    }
  }

  // A shapefile's features; searches apply the definition expression, the selection is kept by OID.
  public class FeatureLayerClass : LayerClass, IFeatureLayer, IFeatureSelection, ITable, ITableFields, ITableDefinition, IHotlinkContainer
  {
    private readonly ShapefileFeatureClass _data;

    public FeatureLayerClass(string shpPath) : base(shpPath, "Shapefile Feature Class", System.IO.Path.GetFileNameWithoutExtension(shpPath))
    {
      _data = ShapefileFeatureClass.Open(shpPath);
      FeatureClass = _data;
      SelectionSet = new SelectionSetClass(_data);
      IField text = Enumerable.Range(0, _data.Fields.FieldCount).Select(i => _data.Fields.get_Field(i))
        .FirstOrDefault(f => f.Type == esriFieldType.esriFieldTypeString);
      DisplayField = text == null ? "" : text.Name;
    }

    public IFeatureClass FeatureClass { get; set; }
    public string DisplayField { get; set; }
    public string HotlinkField { get; set; }
    public string DefinitionExpression { get; set; }
    public ISelectionSet SelectionSet { get; set; }

    public override ISpatialReference SpatialReference
    {
      get { return _data.SpatialReference; }
    }

    public override IEnvelope Extent
    {
      get { return _data.Extent; }
    }

    public IFields Fields
    {
      get { return _data.Fields; }
    }

    public int FieldCount
    {
      get { return _data.Fields.FieldCount; }
    }

    public IField get_Field(int Index)
    {
      return _data.Fields.get_Field(Index);
    }

    public IFieldInfo get_FieldInfo(int Index)
    {
      return (IFieldInfo)_data.Fields.get_Field(Index);
    }

    public int FindField(string Name)
    {
      return _data.FindField(Name);
    }

    /// <summary>
    /// recycling is ignored here, unlike the library, where a recycling cursor reuses one row
    /// object from feature to feature.
    /// </summary>
    public IFeatureCursor Search(IQueryFilter queryFilter, bool recycling)
    {
      return _data.Query(queryFilter, DefinitionExpression, null);
    }

    ICursor ITable.Search(IQueryFilter QueryFilter, bool Recycling)
    {
      return _data.Query(QueryFilter, DefinitionExpression, null);
    }

    public void Clear()
    {
      ((SelectionSetClass)SelectionSet).Clear();
    }
  }

  public class RasterLayerClass : LayerClass, IRasterLayer
  {
    private readonly RasterClass _raster;

    public RasterLayerClass(string path) : base(path, "Raster Dataset", System.IO.Path.GetFileName(path))
    {
      _raster = RasterClass.Open(path);
    }

    public IRaster Raster
    {
      get { return _raster; }
    }

    public override ISpatialReference SpatialReference
    {
      get { return _raster.SpatialReference; }
    }

    public override IEnvelope Extent
    {
      get { return (IEnvelope)((IClone)_raster.Extent).Clone(); }
    }
  }

  public class TinLayerClass : LayerClass, ITinLayer
  {
    public TinLayerClass(string pointShpPath) : base(pointShpPath, "TIN", System.IO.Path.GetFileName(pointShpPath))
    {
      Dataset = TinClass.FromPointShapefile(pointShpPath);
    }

    public ITin Dataset { get; set; }

    public override ISpatialReference SpatialReference
    {
      get { return ((IGeoDataset)Dataset).SpatialReference; }
    }

    public override IEnvelope Extent
    {
      get { return ((IGeoDataset)Dataset).Extent; }
    }
  }

  public static class LayerFactory
  {
    // A shapefile gives a feature layer; an ESRI ASCII grid (.asc) or an image with a world file
    // a raster layer.
    public static ILayer Open(string path)
    {
      if (!File.Exists(path))
      {
        throw new FileNotFoundException("No such data file: " + path, path);
      }
      if (string.Equals(System.IO.Path.GetExtension(path), ".shp", StringComparison.OrdinalIgnoreCase))
      {
        return new FeatureLayerClass(path);
      }
      if (RasterClass.CanOpen(path))
      {
        return new RasterLayerClass(path);
      }
      throw new NotSupportedException("Not a shapefile, an ASCII grid or an image with a world file: " + path);
    }

    // A TIN triangulated from the points (with Z) of a point shapefile.
    public static ILayer OpenTin(string pointShpPath)
    {
      return new TinLayerClass(pointShpPath);
    }
  }

  // A map (data frame) and its view. The host raises the view events through the Fire methods,
  // supplies the ScreenDisplay, and repaints on RefreshRequested.
  public class MapClass : IMap, IActiveView, IActiveViewEvents_Event
  {
    private readonly List<ILayer> _layers = new List<ILayer>();
    private ISpatialReference _spatialReference;
    private esriUnits? _mapUnits;
    private IEnvelope _extent, _fullExtent;

    public MapClass()
    {
      Name = "Layers";
    }

    public event IActiveViewEvents_ContentsChangedEventHandler ContentsChanged;
    public event IActiveViewEvents_FocusMapChangedEventHandler FocusMapChanged;
    public event IActiveViewEvents_SelectionChangedEventHandler SelectionChanged;
    public event IActiveViewEvents_ItemAddedEventHandler ItemAdded;
    public event IActiveViewEvents_AfterDrawEventHandler AfterDraw;
    public event EventHandler RefreshRequested;

    public string Name { get; set; }
    public IScreenDisplay ScreenDisplay { get; set; }

    public IList<ILayer> Layers
    {
      get { return _layers.AsReadOnly(); }
    }

    public int LayerCount
    {
      get { return _layers.Count; }
    }

    // Until set, the map takes the spatial reference of its first layer that has one.
    public ISpatialReference SpatialReference
    {
      get { return _spatialReference ?? _layers.OfType<IGeoDataset>().Select(l => l.SpatialReference).FirstOrDefault(s => s != null); }
      set { _spatialReference = value; }
    }

    public esriUnits MapUnits
    {
      get
      {
        if (_mapUnits.HasValue)
        {
          return _mapUnits.Value;
        }
        // Any projected unit within 0.0001 m of a foot reads as feet (so the US survey foot,
        // 0.3048006, counts), and every other projected unit reads as meters, where the library
        // reports the coordinate system's own unit (a kilometre system gives kilometres there,
        // meters here).
        IProjectedCoordinateSystem projected = SpatialReference as IProjectedCoordinateSystem;
        if (projected != null)
        {
          return Math.Abs(projected.CoordinateUnit.MetersPerUnit - 0.3048) < 0.0001 ? esriUnits.esriFeet : esriUnits.esriMeters;
        }
        return SpatialReference == null ? esriUnits.esriUnknownUnits : esriUnits.esriDecimalDegrees;
      }
      set { _mapUnits = value; }
    }

    public IMap FocusMap
    {
      get { return this; }
      set { }
    }

    public IEnvelope FullExtent
    {
      get
      {
        if (_fullExtent != null)
        {
          return _fullExtent;
        }
        EnvelopeClass env = new EnvelopeClass { SpatialReference = SpatialReference };
        foreach (IGeoDataset layer in _layers.OfType<IGeoDataset>())
        {
          env.Union(layer.Extent);
        }
        return env;
      }
      set { _fullExtent = value; }
    }

    public IEnvelope Extent
    {
      get { return _extent ?? FullExtent; }
      set { _extent = value; }
    }

    public ILayer get_Layer(int Index)
    {
      return _layers[Index];
    }

    // uid names a layer interface by its Guid (e.g. IDataLayer's); null gives every layer.
    public IEnumLayer get_Layers(UID uid, bool recursive)
    {
      // recursive is ignored, unlike the library, which with true also walks into group layers.
      if (uid == null || uid.Value == null)
      {
        return new EnumLayerClass(_layers);
      }
      // The interface is found by a Guid attribute in this assembly; of the interfaces shown only
      // IDataLayer carries one, so a uid for another interface (IFeatureLayer's, say) gives an
      // empty enumeration here, where the library returns the layers implementing it.
      Guid id = new Guid(uid.Value.ToString());
      Type type = typeof(ILayer).Assembly.GetTypes().FirstOrDefault(t => t.IsInterface && t.GetCustomAttributes(typeof(GuidAttribute), false)
        .Cast<GuidAttribute>().Any(g => new Guid(g.Value) == id));
      return new EnumLayerClass(type == null ? Enumerable.Empty<ILayer>() : _layers.Where(type.IsInstanceOfType));
    }

    // Adding a layer raises ItemAdded and ContentsChanged.
    public void AddLayer(ILayer layer)
    {
      _layers.Add(layer);
      FireItemAdded(layer);
      FireContentsChanged();
    }

    public void DeleteLayer(ILayer layer)
    {
      // Removal raises only ContentsChanged and removing a layer that is not in the map raises
      // nothing; the library's view also raises ItemDeleted, which this stub's
      // IActiveViewEvents_Event does not declare.
      if (_layers.Remove(layer))
      {
        FireContentsChanged();
      }
    }

    public void Refresh()
    {
      if (RefreshRequested != null)
      {
        RefreshRequested(this, EventArgs.Empty);
      }
    }

    public void PartialRefresh(esriViewDrawPhase phase, object data, IEnvelope envelope)
    {
      // Phase, data and envelope are ignored and the whole view is repainted, where the library
      // redraws only the given phase within the envelope.
      Refresh();
    }

    void IActiveView.ContentsChanged()
    {
      FireContentsChanged();
    }

    public void FireContentsChanged()
    {
      if (ContentsChanged != null)
      {
        ContentsChanged();
      }
    }

    public void FireFocusMapChanged()
    {
      if (FocusMapChanged != null)
      {
        FocusMapChanged();
      }
    }

    public void FireSelectionChanged()
    {
      if (SelectionChanged != null)
      {
        SelectionChanged();
      }
    }

    public void FireItemAdded(object item)
    {
      if (ItemAdded != null)
      {
        ItemAdded(item);
      }
    }

    public void FireAfterDraw(IDisplay display, esriViewDrawPhase phase)
    {
      if (AfterDraw != null)
      {
        AfterDraw(display, phase);
      }
    }
  }

  public class MapsClass : IMaps
  {
    private readonly List<IMap> _maps = new List<IMap>();

    public int Count
    {
      get { return _maps.Count; }
    }

    IMap IMaps.this[int Index]
    {
      get { return _maps[Index]; }
    }

    public IMap get_Item(int Index)
    {
      return _maps[Index];
    }

    public void Add(IMap map)
    {
      _maps.Add(map);
    }

    public void Remove(IMap map)
    {
      _maps.Remove(map);
    }
  }

  // Draws a layer plainly into a device rectangle showing the map area bounds: points as dots,
  // lines and polygon outlines in one colour each, selected features highlighted, images in their
  // colours, other rasters as grey levels, TINs as their triangle edges.
  internal static class LayerRenderer
  {
    private static readonly Color Selected = Color.Cyan;

    public static void Draw(Graphics g, ILayer layer, IEnvelope bounds, Rectangle frame)
    {
      if (bounds == null || bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0 || frame.Width <= 0 || frame.Height <= 0)
      {
        return;
      }
      Func<IPoint, PointF> device = p => DisplayTransformationClass.ToDevice(bounds, frame, p.X, p.Y);
      if (layer is FeatureLayerClass)
      {
        DrawFeatures(g, (FeatureLayerClass)layer, device);
      }
      else if (layer is IRasterLayer)
      {
        RasterClass raster = (RasterClass)((IRasterLayer)layer).Raster;
        PointF topLeft = device(raster.Extent.LowerLeft), bottomRight = device(raster.Extent.UpperRight);
        InterpolationMode mode = g.InterpolationMode;
        g.InterpolationMode = InterpolationMode.NearestNeighbor;
        g.DrawImage(raster.Picture(), RectangleF.FromLTRB(topLeft.X, bottomRight.Y, bottomRight.X, topLeft.Y));
        g.InterpolationMode = mode;
      }
      else if (layer is ITinLayer)
      {
        using (Pen pen = new Pen(Color.SaddleBrown))
        {
          foreach (var triangle in ((TinClass)((ITinLayer)layer).Dataset).Triangles)
          {
            g.DrawPolygon(pen, triangle.Coordinates.Take(3).Select(c => device(new PointClass { X = c.X, Y = c.Y })).ToArray());
          }
        }
      }
    }

    private static void DrawFeatures(Graphics g, FeatureLayerClass layer, Func<IPoint, PointF> device)
    {
      SelectionSetClass selection = (SelectionSetClass)layer.SelectionSet;
      IFeatureCursor cursor = layer.Search(null, true);
      for (IFeature feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
      {
        bool selected = selection.Ids.Contains(feature.OID);
        PartsGeometryClass shape = feature.Shape as PartsGeometryClass;
        if (feature.Shape is IPoint || feature.Shape is MultipointClass)
        {
          IEnumerable<IPoint> points = shape == null ? new[] { (IPoint)feature.Shape } : shape.Parts.SelectMany(p => p).Cast<IPoint>();
          using (Brush brush = new SolidBrush(selected ? Selected : Color.DarkRed))
          {
            foreach (PointF p in points.Select(device))
            {
              g.FillEllipse(brush, p.X - 3, p.Y - 3, 6, 6);
            }
          }
        }
        else if (shape != null)
        {
          using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
          using (Pen pen = new Pen(selected ? Selected : Color.DimGray, selected ? 2 : 1))
          {
            foreach (List<PointClass> part in shape.Parts.Where(p => p.Count > 1))
            {
              path.StartFigure();
              path.AddLines(part.Select(p => device(p)).ToArray());
            }
            if (shape is PolygonClass)
            {
              path.CloseAllFigures();
              using (Brush brush = new SolidBrush(Color.FromArgb(160, Color.PaleGreen)))
              {
                g.FillPath(brush, path);
              }
            }
            else
            {
              pen.Color = selected ? Selected : Color.RoyalBlue;
            }
            g.DrawPath(pen, path);
          }
        }
      }
    }
  }
}
