/*
 * Holds one material parameter parsed from a definition element's "name", "default" and "type"
 * attributes. The value starts as the default and can be changed afterwards; Clone copies all four
 * fields.
 */
using System;
using System.Xml;

namespace ZalroFen.MxExtension {
  public class LibraryMaterialParameter {
    private ParameterType _type;
    private string _name = "";
    private string _value = "";
    private string _defaultValue = "";

    /// <summary>
    /// A missing attribute comes back from GetAttribute as an empty string, so the name or default
    /// may be empty.
    /// </summary>
    public LibraryMaterialParameter(XmlElement node) {
      _name = node.GetAttribute("name");
      _defaultValue = node.GetAttribute("default");
      _value = _defaultValue;
      // Matching is case-sensitive. A missing or unrecognised type leaves _type at the enum's
      // default value.
      switch (node.GetAttribute("type")) {
        case "Unknown":
          _type = ParameterType.Unknown;
          break;
        case "Image":
          _type = ParameterType.Image;
          break;
        case "Real":
          _type = ParameterType.Real;
          break;
        case "Integer":
          _type = ParameterType.Integer;
          break;
        case "Background":
          _type = ParameterType.Background;
          break;
      }
    }

    private LibraryMaterialParameter(LibraryMaterialParameter source) {
      _name = source.Name;
      _defaultValue = source.DefaultValue;
      _value = source.Value;
      _type = source.Type;
    }

    public LibraryMaterialParameter Clone() {
      return new LibraryMaterialParameter(this);
    }

    public string Name {
      get { return _name; }
    }

    public string DefaultValue {
      get { return _defaultValue; }
    }

    public ParameterType Type {
      get { return _type; }
    }

    public string Value {
      get { return _value; }
      set { _value = value; }
    }

  }
}
