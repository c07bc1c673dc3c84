/*
 * Holds a three-component double vector, reads and writes it as a Vector element with x, y and z
 * child texts, and offers component-wise add, subtract and scale. Numbers are parsed and formatted
 * with the invariant culture, so a saved file reads back the same whatever the machine's locale.
 * The arithmetic methods and Clone return new instances and leave both operands unchanged.
 */
using System.Globalization;
using System.Xml;

namespace ZalroFen.Shared
{
  /// <summary>
  /// A camera vector of a bookmark, stored as a Vector element with x, y and z children.
  /// </summary>
  public class SceneFileVector
  {
    private double _x, _y, _z;

    public SceneFileVector()
    {
    }

    public SceneFileVector(double x, double y, double z)
    {
      _x = x;
      _y = y;
      _z = z;
    }

    public SceneFileVector(XmlElement node)
    {
      // A text that fails to parse leaves its component at 0, because TryParse sets its out value
      // to 0 on failure; for example "1,5" gives 0, not 1.5, since NumberStyles.Float does not
      // allow a thousands separator.
      double.TryParse(SceneFile.GetChildText(node, "x", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out _x);
      double.TryParse(SceneFile.GetChildText(node, "y", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out _y);
      double.TryParse(SceneFile.GetChildText(node, "z", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out _z);
    }

    public SceneFileVector Clone()
    {
      return new SceneFileVector(_x, _y, _z);
    }

    public void Save(XmlNode parent)
    {
      XmlElement node = parent.OwnerDocument.CreateElement("Vector");
      SceneFile.AddTextNode(node, "x", _x.ToString(CultureInfo.InvariantCulture));
      SceneFile.AddTextNode(node, "y", _y.ToString(CultureInfo.InvariantCulture));
      SceneFile.AddTextNode(node, "z", _z.ToString(CultureInfo.InvariantCulture));
      parent.AppendChild(node);
    }

    public SceneFileVector Add(SceneFileVector v)
    {
      return new SceneFileVector(_x + v._x, _y + v._y, _z + v._z);
    }

    public SceneFileVector Subtract(SceneFileVector v)
    {
      return new SceneFileVector(_x - v._x, _y - v._y, _z - v._z);
    }

    public SceneFileVector Multiply(double m)
    {
      return new SceneFileVector(_x * m, _y * m, _z * m);
    }

    public double X { get { return _x; } set { _x = value; } }
    public double Y { get { return _y; } set { _y = value; } }
    public double Z { get { return _z; } set { _z = value; } }
  }
}
