/*
 * Keeps a layer material's name and script-file path and converts it to and from XML. A Material
 * element carries the name as an attribute and the path in a ScriptFile child, and the collection
 * wraps its materials in one Materials element, appended in list order. The parameterless
 * constructors give an empty name and path, or an empty list.
 */
using System.Collections.Generic;
using System.Xml;

namespace ZalroFen.Shared
{
  /// <summary>
  /// A material of a layer: its name and the script file that defines it.
  /// </summary>
  public class SceneFileMaterial
  {
    private string _name;
    private string _scriptFile;

    public SceneFileMaterial()
    {
      _name = "";
      _scriptFile = "";
    }

    public SceneFileMaterial(XmlElement node)
    {
      _name = node.GetAttribute("name");
      _scriptFile = SceneFile.GetChildText(node, "ScriptFile", "");
    }

    public void Save(XmlNode parent)
    {
      XmlElement node = parent.OwnerDocument.CreateElement("Material");
      node.SetAttribute("name", _name);
      SceneFile.AddTextNode(node, "ScriptFile", _scriptFile);
      parent.AppendChild(node);
    }

    public string Name { get { return _name; } set { _name = value; } }
    public string ScriptFile { get { return _scriptFile; } set { _scriptFile = value; } }
  }

  public class SceneFileMaterialCollection : List<SceneFileMaterial>
  {
    public SceneFileMaterialCollection()
    { }

    public SceneFileMaterialCollection(XmlElement node) : base()
    {
      // Only element children named Material are read, so text, comments and elements with other
      // names are skipped, and the stored order is kept.
      foreach (XmlNode child in node.ChildNodes)
        if ((child.Name == "Material") && (child.NodeType == XmlNodeType.Element))
          Add(new SceneFileMaterial((XmlElement)child));
    }

    public void Save(XmlNode parent)
    {
      XmlElement materialsNode = parent.OwnerDocument.CreateElement("Materials");
      foreach (SceneFileMaterial material in this)
        material.Save(materialsNode);
      parent.AppendChild(materialsNode);
    }
  }
}
