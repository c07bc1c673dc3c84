/*
 * Models a library material that is either a single image or a ".template" script, which may have
 * a sibling ".xml" definition giving parameters, a thumbnail source and referenced files. Setting
 * a location picks the material type from the file extension and discards any loaded definition.
 * Most getters call Load on first access, which reads the script and its definition from disk.
 * SaveScript fills the script's "{...}" placeholders from the parameter values. The IPersistXml
 * methods store the location and the value of each parameter, then reapply those values over the
 * defaults loaded from the definition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Xml;

using ZalroFen.Shared;

namespace ZalroFen.MxExtension {
  /// <summary>
  /// A library item representing material(s) that can be applied to 3D objects.
  /// </summary>
  public class LibraryMaterial : LibraryItem, IPersistXml {
    /// <summary>
    /// Stays Image unless SetLocation sees a ".template" extension, matched in any case.
    /// </summary>
    private LibraryMaterialType _materialType = LibraryMaterialType.Image;
    private string _script;
    /// <summary>
    /// Set once Load has run, even when no files were found, so the getters do not retry;
    /// SetLocation clears it.
    /// </summary>
    private bool _loaded;
    private string _thumbnailParameter;
    private string _thumbnailImageLocation = "";
    private List<LibraryMaterialParameter> _parameters;
    private List<string> _referencedFiles;

    public LibraryMaterial() : this("") {
    }

    public LibraryMaterial(string location)
      : base(location) {
      _parameters = new List<LibraryMaterialParameter>();
      _referencedFiles = new List<string>();
      // Called again after the base constructor because the lists are only created after
      // base(location) has run; it also re-clears the lists and _thumbnailParameter.
      SetLocation(location);
    }

    /// <summary>
    /// base(source.Location) runs SetLocation, which resets the lists and the type, before the
    /// fields are copied. An unloaded source yields an unloaded clone that reads its own files from
    /// disk. Parameters are cloned one by one, so later value edits on either copy do not reach the
    /// other.
    /// </summary>
    private LibraryMaterial(LibraryMaterial source) : base(source.Location) {
      _parameters = new List<LibraryMaterialParameter>();
      _referencedFiles = new List<string>();
      _materialType = source.MaterialType;
      if (source.Loaded) {
        _script = source.Script;
        _thumbnailImageLocation = source.ThumbnailImageLocation;
        _thumbnailParameter = source.ThumbnailParameter;
        foreach (LibraryMaterialParameter parameter in source.Parameters) {
          _parameters.Add(parameter.Clone());
        }
        foreach (string sourceReferencedFile in source.ReferencedFiles) {
          _referencedFiles.Add(sourceReferencedFile);
        }
        _loaded = true;
      }
    }

    public LibraryMaterial Clone() {
      return new LibraryMaterial(this);
    }

    /// <summary>
    /// Returns the script for the material.
    /// </summary>
    public string Script {
      get { if (!_loaded) Load(); return _script; }
    }
    
    public List<string> ReferencedFiles {
      get { if (!_loaded) Load(); return _referencedFiles; }
    }

    /// <summary>
    /// Returns the name of the image to use as the thumbnail image.
    /// </summary>
    public string ThumbnailImageLocation {
      get { if (!_loaded) Load(); return _thumbnailImageLocation; }
    }

    /// <summary>
    /// Returns the name of the parameter that must be used as the thumbnail image.
    /// </summary>
    public string ThumbnailParameter {
      get { if (!_loaded) Load(); return _thumbnailParameter; }
    }

    /// <summary>
    /// Returns the type of material that this item represents: single image or a script + optional images.
    /// </summary>
    public LibraryMaterialType MaterialType {
      get { return _materialType; }
    }

    /// <summary>
    /// Returns the "friendly name" of the item.  Same as path unless overridden by item to return something else.
    /// </summary>
    public override String Name {
      // Nine is the length of ".material"; the suffix match is case-insensitive and applies only
      // to Script materials.
      get {
        string value = base.Name;
        // Strip the .material extension if necessary.
        if (_materialType == LibraryMaterialType.Script && value.ToLower().EndsWith(".material")) {
          value = value.Substring(0, value.Length - 9);
        }
        return value;
      }
    }

    public ICollection<LibraryMaterialParameter> Parameters {
      get { if (!_loaded) Load(); return _parameters; }
    }

    /// <summary>
    /// Returns the first parameter whose name matches exactly, case-sensitively, or null. It loads
    /// the definition first if needed.
    /// </summary>
    public LibraryMaterialParameter GetParameter(string name) {
      if (!_loaded) Load();
      foreach (LibraryMaterialParameter parameter in _parameters) {
        if (parameter.Name == name) return parameter;
      }
      return null;
    }

    public bool Loaded {
      get { return _loaded; }
    }

    /// <summary>
    /// "{Material Name}" is replaced first, then each "{name}" placeholder. Background parameters
    /// take backgroundName, and relative Image paths are cut to their file name. A value containing
    /// a space is quoted unless it already starts with a quote, so the relative value "tex/old
    /// brick.png" becomes "\"old brick.png\"".
    /// </summary>
    public void SaveScript(Stream stream, string materialName, string backgroundName) {
      if (!_loaded) throw new Exception("The material is not loaded.");
      string script = _script.Replace("{Material Name}", materialName);
      foreach (LibraryMaterialParameter parameter in _parameters) {
        string value = parameter.Value;
        if (parameter.Type == ParameterType.Background) {
          value = backgroundName;
        } else if ((parameter.Type == ParameterType.Image) && (!System.IO.Path.IsPathRooted(value))) {
          value = System.IO.Path.GetFileName(parameter.Value);
        }
        if (value.Contains(" ") && (!value.StartsWith("\""))) value = "\"" + value + "\"";
        script = script.Replace("{" + parameter.Name + "}", value);
      }
      // The writer is flushed but not disposed, which leaves the caller's stream open.
      StreamWriter writer = new StreamWriter(stream);
      writer.Write(script);
      writer.Flush();
    }

    /// <summary>
    /// Only Script materials read anything: the script text and, if present, the definition next to
    /// it.
    /// </summary>
    public void Load() {
      if (_materialType == LibraryMaterialType.Script) {
        string filename = Location;
        // For "lib/stone.template" the definition is looked for at "lib/stone.xml".
        string xmlFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Location), System.IO.Path.GetFileNameWithoutExtension(Location) + ".xml");
        filename = Library.GetFullPath(filename);
        xmlFilename = Library.GetFullPath(xmlFilename);
        if (File.Exists(filename)) {
          StreamReader reader = new StreamReader(filename);
          _script = reader.ReadToEnd();
          reader.Close();
          if (File.Exists(xmlFilename)) {
            LoadDefinition(xmlFilename);
          }
        } 
      }
      _loaded = true;
   }

    private void LoadDefinition(string filename) {
      XmlDocument document = new XmlDocument();
      // Without a resolver, no external DTDs or entities are fetched while parsing.
      document.XmlResolver = null;
      document.Load(filename);
      // descendant:: finds the first matching element at any depth.
      XmlNode node = document.SelectSingleNode("descendant::ThumbnailParameter");
      if (node != null) _thumbnailParameter = node.InnerText;
      node = document.SelectSingleNode("descendant::ThumbnailImage");
      if (node != null) _thumbnailImageLocation = node.InnerText;
      // The parameter list is replaced, while referenced files are appended to the list that
      // SetLocation last reset.
      _parameters = new List<LibraryMaterialParameter>();
      XmlNodeList parameterNodes = document.SelectNodes("descendant::Parameter");
      foreach (XmlNode parameterNode in parameterNodes) {
        if (parameterNode.NodeType == XmlNodeType.Element) {
          _parameters.Add(new LibraryMaterialParameter((XmlElement)parameterNode));
        }
      }
      XmlNodeList fileNodes = document.SelectNodes("descendant::Files/File");
      foreach (XmlNode fileNode in fileNodes) {
        _referencedFiles.Add(((XmlElement) fileNode).InnerText);
      }
    }

    /// <summary>
    /// An empty or null location leaves the type and the loaded state of the material unchanged.
    /// </summary>
    protected override void SetLocation(string location) {
      base.SetLocation(location);
      if (!string.IsNullOrEmpty(location)) {
        string extension = System.IO.Path.GetExtension(location).ToLower();
        if (extension == ".template") {
          _materialType = LibraryMaterialType.Script;
        } else {
          _materialType = LibraryMaterialType.Image;
        }
        // A new location discards parameters, referenced files and the thumbnail parameter, and
        // the material is loaded again from its new files on first access.
        _parameters = new List<LibraryMaterialParameter>();
        _referencedFiles = new List<string>();
        _thumbnailParameter = null;
        _loaded = false;
      } 
    }

    /// <summary>
    /// Image materials use their own file. Script materials use ThumbnailImage if it is set,
    /// otherwise the value of the named thumbnail parameter. With no file, LoadImage returns null
    /// and the base class uses a blank bitmap.
    /// </summary>
    protected override Image LoadThumbnail(int maxSize) {
      Image image = null;
      if (!_loaded) Load();
      LibraryMaterialParameter parameter;
      string filename = null;
      if (_materialType == LibraryMaterialType.Image) {
        filename = Location;
      } else if (_materialType == LibraryMaterialType.Script) {
        if (!string.IsNullOrEmpty(_thumbnailImageLocation)) {
          filename = _thumbnailImageLocation;
        } else if (!string.IsNullOrEmpty(_thumbnailParameter)) {
          parameter = GetParameter(_thumbnailParameter);
          if (parameter != null) filename = parameter.Value;
        }
      }
      image = LoadImage(filename, maxSize);
      return image;
    }

    #region IPersistXml Members

    /// <summary>
    /// Reads _parameters directly without loading, so an unloaded material writes only its
    /// Location. Write errors are ignored.
    /// </summary>
    public void Save(XmlWriter writer) {
      try {
        writer.WriteElementString("Location", Location);
        foreach (LibraryMaterialParameter parameter in _parameters) {
          writer.WriteStartElement("Parameter");
          writer.WriteAttributeString("name", parameter.Name);
          writer.WriteAttributeString("value", parameter.Value);
          writer.WriteEndElement();
        }
      } catch (Exception) { }
    }

    public void Load(XmlReader reader) {
      try {
        while (!reader.EOF) {
          if (reader.NodeType == XmlNodeType.Element) {
            if (reader.Name == "Location") {
              // SetLocation discards the parameters, so Location must come before the Parameter
              // elements in the stream.
              SetLocation(reader.ReadString());
            } else if (reader.Name == "Parameter") {
              string name = reader.GetAttribute("name");
              string value = reader.GetAttribute("value");
              // GetParameter loads the definition, and the stored value then overrides its
              // default; names not found in the definition are dropped.
              LibraryMaterialParameter parameter = GetParameter(name);
              if (parameter != null) {
                parameter.Value = value;
              }
            }
          }
          reader.Read();
        }
      } catch (Exception) { }
    }

    #endregion

  }
}
