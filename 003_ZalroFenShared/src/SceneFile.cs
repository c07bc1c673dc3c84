/*
 * Holds a scene document in memory and saves it to, or loads it from, XML with a Scene root
 * element. The root has id and name attributes, text children for author, description, background,
 * background offset and z-scale, and sections written by the extent and collection classes. Save
 * leaves out empty sections, and Load replaces only the sections it finds, so missing ones keep
 * their earlier values. The static helpers AddTextNode, GetChildText and GetChild are shared with
 * other scene classes such as the bookmarks. HasUnsavedChanges is cleared by Save and Load but set
 * only by callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace ZalroFen.Shared
{
  public class SceneFile
  {
    /// <summary>
    /// Until Load runs, ZScale and BackgroundOffset are 0 and Author, Description and Background
    /// are null; the defaults 1, 0.5 and "Mountains" are applied only by Load.
    /// </summary>
    public SceneFile()
    {
      _extent = new SceneFileExtent();
      _maps = new SceneFileMapCollection ();
      _bookmarks = new SceneFileBookmarkCollection ();
      _settings = new SceneFileSettingsCollection ();
      _tours = new SceneFileTourCollection ();

      _unsavedChanges = false;

      _name = "";
      _id = Guid.Empty;
    }

    public SceneFile (Stream stream) : this()
    {
      Load (stream);
    }

    /// <summary>
    /// Guid.Empty until it is set or loaded.
    /// </summary>
    public Guid ID
    {
      [DebuggerStepThrough]
      get { return _id; }
      [DebuggerStepThrough]
      set { _id = value; }
    }

    public string Name
    {
      [DebuggerStepThrough]
      get { return _name; }
      [DebuggerStepThrough]
      set { _name = value; }
    }

    public string Author
    {
      [DebuggerStepThrough]
      get { return _author; }
      [DebuggerStepThrough]
      set { _author = value; }
    }

    public string Description
    {
      [DebuggerStepThrough]
      get { return _description; }
      [DebuggerStepThrough]
      set { _description = value; }
    }

    public string Background
    {
      [DebuggerStepThrough]
      get { return _background; }
      [DebuggerStepThrough]
      set { _background = value; }
    }

    public SceneFileExtent Extent
    {
      [DebuggerStepThrough] 
      get { return _extent; }
      [DebuggerStepThrough]
      set { _extent = value; }
    }

    public SceneFileMapCollection Maps
    {
      [DebuggerStepThrough]
      get { return _maps; }
      [DebuggerStepThrough]
      set { _maps = value; }
    }

    public SceneFileBookmarkCollection Bookmarks
    {
      [DebuggerStepThrough]
      get { return _bookmarks; }
      [DebuggerStepThrough]
      set { _bookmarks = value; }
    }

    public SceneFileTourCollection Tours
    {
      [DebuggerStepThrough]
      get { return _tours; }
      [DebuggerStepThrough]
      set { _tours = value; }
    }

    public SceneFileSettingsCollection Settings
    {
      [DebuggerStepThrough] 
      get { return _settings; }
      [DebuggerStepThrough]
      set { _settings = value; }
    }

    public float ZScale
    {
      [DebuggerStepThrough] 
      get { return _zscale; }
      [DebuggerStepThrough] 
      set { _zscale = value; }
    }

    public float BackgroundOffset
    { 
      get { return _backgroundOffset; }
      set { _backgroundOffset = value; }
    }

    public bool HasUnsavedChanges
    {
      [DebuggerStepThrough] 
      get { return _unsavedChanges; }
      [DebuggerStepThrough] 
      set { _unsavedChanges = value; }
    }

    /// <summary>
    /// Builds the whole document in memory before writing anything to the stream.
    /// </summary>
    public void Save (Stream stream)
    {
      XmlDocument doc = new XmlDocument ();
      XmlElement root = doc.CreateElement ("Scene");

      // Set attributes
      root.SetAttribute ("id", _id.ToString ("B"));
      root.SetAttribute ("name", _name);

      // Add base nodes
      AddTextNode (root, "Author", _author);
      AddTextNode (root, "Description", _description);
      AddTextNode (root, "Background", _background);
      // The invariant culture always writes '.' as the decimal point, which is what Load's
      // invariant parse expects.
      AddTextNode (root, "BackgroundOffset", _backgroundOffset.ToString (CultureInfo.InvariantCulture));
      AddTextNode (root, "ZScale", _zscale.ToString (CultureInfo.InvariantCulture));

      if (!_extent.Empty)
      {
        _extent.Save (root, "Extent");
      }

      if (_maps.Count > 0)
      {
        // Write maps to the xml
        _maps.Save (root);
      }

      if (_bookmarks.Count > 0)
      {
        // Write bookmarks to the xml
        _bookmarks.Save (root);
      }

      if (_tours.Count > 0)
      {
        _tours.Save (root);
      }

      if (_settings.Count > 0)
      {
        // Write settings to the xml
        _settings.Save (root);
      }

      // The root is attached only after all its children have been built.
      doc.AppendChild (root);

      doc.Save (stream);

      // Reached only if doc.Save succeeds; if it throws, the flag keeps its value.
      HasUnsavedChanges = false;
    }

    /// <summary>
    /// With XmlResolver set to null, external resources such as DTDs are not fetched while parsing.
    /// </summary>
    public void Load (Stream stream)
    {
      XmlDocument doc = new XmlDocument ();
      doc.XmlResolver = null;
      doc.Load (stream);

      // Only the root element is checked; a file whose root is not Scene leaves every field
      // unchanged.
      XmlNode sceneNode = doc.DocumentElement;
      if (sceneNode.NodeType == XmlNodeType.Element &&
          sceneNode.Name == "Scene")
      {
        XmlElement root = (XmlElement)sceneNode;

        // A malformed id throws FormatException. Because the id is read first, no field has been
        // changed at that point.
        if (root.HasAttribute ("id")) _id = new Guid (root.GetAttribute ("id"));
        if (root.HasAttribute ("name")) _name = root.GetAttribute ("name");

        // A missing element gets the default given here. An element that is present but empty
        // gives "", not the default.
        _author = GetChildText (root, "Author", "");
        _description = GetChildText (root, "Description", "");
        _background = GetChildText (root, "Background", "Mountains");
        // TryParse sets its out value to 0 when it fails. A missing ZScale gives 1, but a ZScale
        // of "abc" gives 0.
        float.TryParse (GetChildText (root, "ZScale", "1"), NumberStyles.Float, CultureInfo.InvariantCulture, out _zscale);
        float.TryParse (GetChildText (root, "BackgroundOffset", "0.5"), NumberStyles.Float, CultureInfo.InvariantCulture, out _backgroundOffset);

        XmlElement terrainNode = GetChild (root, "Extent");
        // Each section is replaced only when its element is present; otherwise the current object
        // stays.
        if (terrainNode != null) _extent = new SceneFileExtent (terrainNode);

        XmlElement mapsNode = GetChild (root, "Maps");
        if (mapsNode != null) _maps = new SceneFileMapCollection (mapsNode);

        XmlElement toursNode = GetChild (root, "Tours");
        if (toursNode != null) _tours = new SceneFileTourCollection (toursNode);

        XmlElement bookmarksNode = GetChild (root, "Bookmarks");
        if (bookmarksNode != null) _bookmarks = new SceneFileBookmarkCollection (bookmarksNode);

        XmlElement settingsNode = GetChild (root, "Settings");
        if (settingsNode != null) _settings = new SceneFileSettingsCollection (settingsNode);
      }

      // Runs even when the root is not Scene, so the flag is cleared either way.
      _unsavedChanges = false;
    }

    /// <summary>
    /// For each map in turn, adds the terrain model file and height map file when they are
    /// non-empty, then every layer's files. Duplicates are kept, and folder is passed only to the
    /// layers.
    /// </summary>
    public List<string> GetAllLayerFiles (string folder)
    {
      List<string> res = new List<string>();

      foreach (SceneFileMap map in _maps)
      {
        if (!String.IsNullOrEmpty (map.Terrain.ModelFile))
        {
          res.Add (map.Terrain.ModelFile);
        }

        if (!String.IsNullOrEmpty (map.Terrain.HeightMapFile))
        {
          res.Add (map.Terrain.HeightMapFile);
        }

        foreach (SceneFileLayer layer in map.Layers)
        {
          res.AddRange (layer.GetFiles (folder));
        }
      }

      return res;
    }

    /// <summary>
    /// Flattens the layers of all maps, in map order, into one list of the same layer objects, not
    /// copies.
    /// </summary>
    public List<SceneFileLayer> GetAllLayers()
    {
      List<SceneFileLayer> res = new List<SceneFileLayer>();

      foreach (SceneFileMap map in _maps)
      {        
        foreach (SceneFileLayer layer in map.Layers)
        {
          res.Add (layer);
        }
      }

      return res;
    }

    /// <summary>
    /// Creates the element in the parent's owner document, appends it as the parent's last child
    /// and returns it.
    /// </summary>
    internal static XmlElement AddTextNode (XmlNode parent, string name, string value)
    {
      XmlElement res;

      res = parent.OwnerDocument.CreateElement (name);

      res.InnerText = value;
      parent.AppendChild (res);

      return res;
    }

    /// <summary>
    /// Returns the InnerText of the first child with a matching name, whatever its node type, so an
    /// empty element yields "" rather than defaultValue.
    /// </summary>
    internal static string GetChildText (XmlNode parent, string name, string defaultValue)
    {
      foreach (XmlNode node in parent.ChildNodes)
      {
        if (node.Name == name)
        {
          return node.InnerText;
        }
      }

      return defaultValue;
    }

    /// <summary>
    /// Matches elements only and returns the first one with that name, or null when there is none.
    /// </summary>
    internal static XmlElement GetChild (XmlNode parent, string name)
    {
      foreach (XmlNode node in parent.ChildNodes)
      {
        if (node.NodeType == XmlNodeType.Element &&
            node.Name == name)
        {
          return (XmlElement)node;
        }
      }

      return null;
    }

    private string _name;
    private string _author;
    private string _description;
    private string _background;
    private Guid _id;
    private SceneFileExtent _extent;
    private SceneFileMapCollection _maps;
    private SceneFileBookmarkCollection _bookmarks;
    private SceneFileSettingsCollection _settings;
    private SceneFileTourCollection _tours;
    private float _zscale;
    private float _backgroundOffset;
    private bool _unsavedChanges;
  }
}
