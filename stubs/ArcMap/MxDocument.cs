// A stand-in for the GIS desktop host: its map document (maps, layers, focus map, selection) and
// the document file, the host's own XML: maps, layers (data path, name, visibility, the
// persisted layer extensions) and the extensions' persisted streams.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;

namespace HostStandIn
{
  public class MxDocument : IDocument, IMxDocument, IDocumentDirty, IDocumentEvents_Event, IContentsView
  {
    private const string TinPrefix = "tin:";
    private readonly HostApplication _app;
    private MapsClass _maps = new MapsClass();
    private MapClass _focus;

    public MxDocument(HostApplication app)
    {
      _app = app;
    }

    public event IDocumentEvents_OpenDocumentEventHandler OpenDocument;
    public event IDocumentEvents_NewDocumentEventHandler NewDocument;
    public event IDocumentEvents_ActiveViewChangedEventHandler ActiveViewChanged;

    // Raised when the table of contents or the title must be shown again.
    public event Action Changed;

    public string Title { get; set; }
    public string FilePath { get; private set; }
    public bool Dirty { get; private set; }

    public ICommandBars CommandBars
    {
      get { return _app; }
    }

    public IApplication Parent
    {
      get { return _app; }
    }

    public IMaps Maps
    {
      get { return _maps; }
    }

    public IMap FocusMap
    {
      get { return _focus; }
    }

    // In the data view the active view is the focus map.
    public IActiveView ActiveView
    {
      get { return _focus; }
      set { SetFocusMap((IMap)value); }
    }

    public IActiveView ActivatedView
    {
      get { return _focus; }
    }

    public IContentsView CurrentContentsView
    {
      get { return this; }
    }

    void IContentsView.Refresh(object Item)
    {
      OnChanged();
    }

    public void SetDirty()
    {
      Dirty = true;
      OnChanged();
    }

    private void OnChanged()
    {
      Changed?.Invoke();
    }

    // As a COM event source does, the host goes on when a listener fails.
    public static void Raise(Action fire)
    {
      try
      {
        fire();
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine("An event listener failed: " + ex);
      }
    }

    public void New()
    {
      Reset("Untitled", null);
      _focus = _app.NewMap("Layers");
      _maps.Add(_focus);
      OnChanged();
      Raise(() => NewDocument?.Invoke());
    }

    // Layers come back with their layer extensions (re-created by class id and loaded), then the
    // extensions load their streams, then OpenDocument is raised.
    public void Open(string path)
    {
      XElement root = XDocument.Load(path).Root;
      Reset(Path.GetFileName(path), Path.GetFullPath(path));
      string folder = Path.GetDirectoryName(FilePath);
      foreach (XElement m in root.Elements("Map"))
      {
        MapClass map = _app.NewMap((string)m.Attribute("name"));
        _maps.Add(map);
        if ((bool)m.Attribute("focus") || _focus == null)
        {
          _focus = map;
        }
        foreach (XElement l in m.Elements("Layer"))
        {
          // A layer whose data cannot be opened is left out of the map, with a console message;
          // ArcMap keeps such a layer in the map with a broken data source.
          try
          {
            ILayer layer = OpenLayer((string)l.Attribute("data"), folder);
            layer.Name = (string)l.Attribute("name");
            layer.Visible = (bool)l.Attribute("visible");
            foreach (XElement e in l.Elements("Extension"))
            {
              Type type = _app.FindClass((string)e.Attribute("clsid"));
              if (type != null)
              {
                object extension = Activator.CreateInstance(type);
                ((IPersistStream)extension).Load(Stream(e));
                ((ILayerExtensions)layer).AddExtension(extension);
              }
            }
            map.AddLayer(layer);
          }
          catch (Exception ex)
          {
            Console.Error.WriteLine("Layer " + (string)l.Attribute("name") + " not restored: " + ex.Message);
          }
        }
      }
      if (_focus == null)
      {
        _focus = _app.NewMap("Layers");
        _maps.Add(_focus);
      }
      foreach (XElement e in root.Elements("Extension"))
      {
        IPersistStream extension = _app.Extensions.OfType<IPersistStream>().FirstOrDefault(x => ClassId(x) == new Guid((string)e.Attribute("clsid")));
        if (extension != null)
        {
          extension.Load(Stream(e));
        }
      }
      OnChanged();
      Raise(() => OpenDocument?.Invoke());
    }

    public void Save(string path)
    {
      XElement root = new XElement("HostDocument", _app.Extensions.OfType<IPersistStream>().Select(x => Persist(x)));
      for (int i = 0; i < _maps.Count; i++)
      {
        MapClass map = (MapClass)_maps.get_Item(i);
        root.Add(new XElement("Map", new XAttribute("name", map.Name), new XAttribute("focus", map == _focus),
          map.Layers.Select(layer => new XElement("Layer",
            new XAttribute("data", (layer is TinLayerClass ? TinPrefix : "") + ((LayerClass)layer).DataPath),
            new XAttribute("name", layer.Name), new XAttribute("visible", layer.Visible),
            Enumerable.Range(0, ((ILayerExtensions)layer).ExtensionCount).Select(n => ((ILayerExtensions)layer).get_Extension(n))
              .OfType<IPersistStream>().Select(x => Persist(x))))));
      }
      new XDocument(root).Save(path);
      FilePath = Path.GetFullPath(path);
      Title = Path.GetFileName(path);
      Dirty = false;
      OnChanged();
    }

    private void Reset(string title, string path)
    {
      _maps = new MapsClass();
      _focus = null;
      Title = title;
      FilePath = path;
      Dirty = false;
    }

    private static Guid ClassId(IPersist persist)
    {
      Guid id;
      persist.GetClassID(out id);
      return id;
    }

    private static XElement Persist(IPersistStream persist)
    {
      MemoryStream stream = new MemoryStream();
      persist.Save(new StreamAdapter(stream), 1);
      ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(persist.GetType(), typeof(ProgIdAttribute));
      return new XElement("Extension", new XAttribute("clsid", ClassId(persist).ToString("B")),
        new XAttribute("progid", progId == null ? "" : progId.Value), Convert.ToBase64String(stream.ToArray()));
    }

    private static IStream Stream(XElement e)
    {
      return new StreamAdapter(new MemoryStream(Convert.FromBase64String(e.Value)));
    }

    private static ILayer OpenLayer(string data, string folder)
    {
      bool tin = data.StartsWith(TinPrefix, StringComparison.OrdinalIgnoreCase);
      string path = Path.Combine(folder, tin ? data.Substring(TinPrefix.Length) : data);
      return tin ? LayerFactory.OpenTin(path) : LayerFactory.Open(path);
    }

    // As Add Data: the new layer raises ItemAdded and ContentsChanged on its map.
    public ILayer AddData(IMap map, string data)
    {
      ILayer layer = OpenLayer(data, Environment.CurrentDirectory);
      Raise(() => ((MapClass)map).AddLayer(layer));
      SetDirty();
      ((MapClass)map).Refresh();
      return layer;
    }

    // Insert > Data Frame: the new map becomes the focus map.
    public IMap InsertMap()
    {
      MapClass map = _app.NewMap("New Data Frame");
      _maps.Add(map);
      SetFocusMap(map);
      SetDirty();
      return map;
    }

    // The listeners of the view that was active hear that another map has the focus, then the
    // document's listeners that the focus map is the active view now.
    public void SetFocusMap(IMap map)
    {
      if (map == null || map == _focus)
      {
        return;
      }
      MapClass previous = _focus;
      _focus = (MapClass)map;
      Raise(previous.FireFocusMapChanged);
      Raise(() => ActiveViewChanged?.Invoke());
      _focus.Refresh();
      OnChanged();
    }

    public void SetVisible(ILayer layer, bool visible)
    {
      layer.Visible = visible;
      Raise(_focus.FireContentsChanged);
      _focus.Refresh();
      SetDirty();
    }

    public void SelectAll(IFeatureLayer layer)
    {
      IFeatureCursor cursor = layer.Search(null, false);
      for (IFeature feature = cursor.NextFeature(); feature != null; feature = cursor.NextFeature())
      {
        ((IFeatureSelection)layer).SelectionSet.Add(feature.OID);
      }
      Raise(_focus.FireSelectionChanged);
      _focus.Refresh();
    }

    public void ClearSelection()
    {
      foreach (IFeatureSelection layer in _focus.Layers.OfType<IFeatureSelection>())
      {
        layer.Clear();
      }
      Raise(_focus.FireSelectionChanged);
      _focus.Refresh();
    }
  }
}
