/*
 * A list of named camera views. Each bookmark holds a time plus camera position, camera direction
 * and focus point vectors, stored in the XML layout of the sample above. The collection reads
 * Bookmark child elements and writes one child per bookmark under a Bookmarks element, and Clone
 * makes deep copies through each bookmark's Clone. The vector setters store clones, so a bookmark
 * never shares a vector with the code that set it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace ZalroFen.Shared
{
  //  <Bookmarks>
	//  <Bookmark name="Bookmark 1">
	//    <Time>random</Time>
	//    <CameraPosition>
	//      <Vector>
	//        <x>10191.3603113752</x>
	//        <y>29116.221928007</y>
	//        <z>10339.1133356926</z>
	//      </Vector>
	//    </CameraPosition>
    //    <CameraDirection>
    //      <Vector>
	//        <x>-0.668492556696394</x>
	//        <y>-0.630110159512326</y>
	//        <z>-0.39971043859671</z>
    //      </Vector>
    //    </CameraDirection>
	//    <FocusPoint>
    //      <Vector>
    //        <x>-0.85841935945635</x>
	//        <y>-0.398244659369172</y>
	//        <z>-0.325127414865641</z>
	//      </Vector>
	//    </FocusPoint>
	//  </Bookmark>
	//</Bookmarks>

  public class SceneFileBookmarkCollection : List<SceneFileBookmark>
  {
    public SceneFileBookmarkCollection()
    {
    }

    /// <summary>
    /// Children that are not Bookmark elements are skipped, and bookmarks keep their document
    /// order.
    /// </summary>
    public SceneFileBookmarkCollection (XmlElement node)
    {
      foreach (XmlNode child in node.ChildNodes)
      {
        if (child.Name == "Bookmark" &&
            child.NodeType == XmlNodeType.Element)
        {
          this.Add (new SceneFileBookmark ((XmlElement)child));
        }
      }
    }

    /// <summary>
    /// Every bookmark in the new collection is a separate copy, so editing one collection leaves
    /// the other unchanged.
    /// </summary>
    public SceneFileBookmarkCollection Clone ()
    {
      SceneFileBookmarkCollection res = new SceneFileBookmarkCollection();

      foreach (SceneFileBookmark bookmark in this)
      {
        res.Add (bookmark.Clone());
      }

      return res;
    }

    /// <summary>
    /// Always writes a Bookmarks element, even when the list is empty; SceneFile.Save calls this
    /// only when Count is above 0.
    /// </summary>
    public void Save (XmlNode parent)
    {
      XmlElement bookmarksNode = parent.OwnerDocument.CreateElement ("Bookmarks");

      foreach (SceneFileBookmark bookmark in this)
      {
        bookmark.Save (bookmarksNode);
      }

      parent.AppendChild (bookmarksNode);
    }

    /// <summary>
    /// Returns the first bookmark whose name is equal under the case-sensitive string ==, or null.
    /// Names may repeat, and later bookmarks with the same name are never returned.
    /// </summary>
    public SceneFileBookmark GetByName (string name)
    {
      foreach (SceneFileBookmark bookmark in this)
      {
        if (bookmark.Name == name)
        {
          return bookmark;
        }
      }

      return null;
    }
  }

  public class SceneFileBookmark
  {
    SceneFileVector _cameraPosition;
    SceneFileVector _cameraDirection;
    SceneFileVector _focusPoint;
    string _name;
    double _time;
    
    /// <summary>
    /// The vectors start as new objects, so Save and Clone can call them even when a file lacks
    /// those elements.
    /// </summary>
    public SceneFileBookmark()
    {
      _cameraPosition = new SceneFileVector();
      _cameraDirection = new SceneFileVector();
      _focusPoint = new SceneFileVector();
      _name = "";
      _time = 0.0;
    }

    /// <summary>
    /// Starts from the defaults, and each missing element keeps its default. A missing Time reads
    /// as "0"; a non-numeric Time, such as the sample's, also gives 0 because TryParse fails.
    /// </summary>
    public SceneFileBookmark (XmlElement node) : this()
    {
      if (node.HasAttribute ("name")) _name = node.GetAttribute ("name");

      double.TryParse (SceneFile.GetChildText (node, "Time", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out _time);

      XmlElement mainNode = SceneFile.GetChild (node, "CameraPosition");
      // A position counts only if it is wrapped in a nested Vector element; a CameraPosition
      // without one keeps the default vector.
      if (mainNode != null)
      {
        XmlElement vectorNode = SceneFile.GetChild (mainNode, "Vector");
        if (vectorNode != null)  _cameraPosition = new SceneFileVector (vectorNode);
      }

      mainNode = SceneFile.GetChild (node, "CameraDirection");
      if (mainNode != null)
      {
        XmlElement vectorNode = SceneFile.GetChild (mainNode, "Vector");
        if (vectorNode != null) _cameraDirection = new SceneFileVector (vectorNode);
      }

      mainNode = SceneFile.GetChild (node, "FocusPoint");
      if (mainNode != null)
      {
        XmlElement vectorNode = SceneFile.GetChild (mainNode, "Vector");
        if (vectorNode != null) _focusPoint = new SceneFileVector (vectorNode);
      }
    }

    /// <summary>
    /// Assigns through the setters, which clone again, so the result shares no vector with this
    /// bookmark.
    /// </summary>
    public SceneFileBookmark Clone ()
    {
      SceneFileBookmark res = new SceneFileBookmark();

      res.Name = _name;
      res.CameraDirection = _cameraDirection.Clone();
      res.CameraPosition = _cameraPosition.Clone();
      res.FocusPoint = _focusPoint.Clone();
      res.Time = _time;

      return res;
    }

    /// <summary>
    /// Builds the whole Bookmark element before appending it to parent. The constructor looks
    /// children up by name, so their order here is not required for reading.
    /// </summary>
    public void Save (XmlNode parent)
    {
      XmlElement bookmarkNode = parent.OwnerDocument.CreateElement ("Bookmark");

      bookmarkNode.SetAttribute ("name", _name);
      // Time is written and read back with the invariant culture, so files may move between
      // locales.
      SceneFile.AddTextNode (bookmarkNode, "Time", _time.ToString(CultureInfo.InvariantCulture));

      XmlElement cameraPoistionNode = parent.OwnerDocument.CreateElement ("CameraPosition");
      bookmarkNode.AppendChild (cameraPoistionNode);
      _cameraPosition.Save (cameraPoistionNode);

      XmlElement cameraDirectionNode = parent.OwnerDocument.CreateElement ("CameraDirection");
      bookmarkNode.AppendChild (cameraDirectionNode);
      _cameraDirection.Save (cameraDirectionNode);

      XmlElement focusPointNode = parent.OwnerDocument.CreateElement ("FocusPoint");
      bookmarkNode.AppendChild (focusPointNode);
      _focusPoint.Save (focusPointNode);

      parent.AppendChild (bookmarkNode);
    }

    public SceneFileVector CameraPosition
    {
      [DebuggerStepThrough] get { return _cameraPosition; }
      // Stores a clone of value, so later changes to the caller's vector do not reach the
      // bookmark. Assigning null throws NullReferenceException.
      [DebuggerStepThrough] set { _cameraPosition = value.Clone(); }
    }

    public SceneFileVector CameraDirection
    {
      [DebuggerStepThrough] get { return _cameraDirection; }
      [DebuggerStepThrough] set { _cameraDirection = value.Clone(); }
    }

    public SceneFileVector FocusPoint
    {
      [DebuggerStepThrough] get { return _focusPoint; }
      [DebuggerStepThrough] set { _focusPoint = value.Clone(); }
    }

    public double Time
    {
      [DebuggerStepThrough] get { return _time; }
      [DebuggerStepThrough] set { _time = value; }
    }

    public string Name
    {
      [DebuggerStepThrough] get { return _name; }
      [DebuggerStepThrough] set { _name = value; }
    }
  }
}
