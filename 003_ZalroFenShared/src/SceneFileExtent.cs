/*
 * An axis-aligned box given by minimum and maximum x, y and z, read from and written to the six
 * attributes of one XML element. NaN in the minimum x marks an empty box, which SceneFileLayer
 * leaves out when saving.
 */
using System.Globalization;
using System.Xml;

namespace ZalroFen.Shared
{
    public class SceneFileExtent
    {
        /// <summary>
        /// No ordering is checked: a minimum may exceed its maximum, and any value may be NaN or
        /// infinite.
        /// </summary>
        private double _xmin, _xmax, _ymin, _ymax, _zmin, _zmax;

        public SceneFileExtent()
        {
            // NaN in every field marks the box as empty until values are set.
            _xmin = _xmax = _ymin = _ymax = _zmin = _zmax = double.NaN;
        }

        public SceneFileExtent(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax)
        {
            _xmin = xmin;
            _xmax = xmax;
            _ymin = ymin;
            _ymax = ymax;
            _zmin = zmin;
            _zmax = zmax;
        }

        /// <summary>
        /// All six attributes are required. A missing one gives an empty string, and double.Parse
        /// then throws. Both sides use the invariant culture.
        /// </summary>
        public SceneFileExtent(XmlElement node)
        {
            _xmin = double.Parse(node.GetAttribute("xmin"), CultureInfo.InvariantCulture);
            _xmax = double.Parse(node.GetAttribute("xmax"), CultureInfo.InvariantCulture);
            _ymin = double.Parse(node.GetAttribute("ymin"), CultureInfo.InvariantCulture);
            _ymax = double.Parse(node.GetAttribute("ymax"), CultureInfo.InvariantCulture);
            _zmin = double.Parse(node.GetAttribute("zmin"), CultureInfo.InvariantCulture);
            _zmax = double.Parse(node.GetAttribute("zmax"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends a new child element with the given name. The parent must belong to a document,
        /// because an XmlDocument's own OwnerDocument is null. NaN values are written as "NaN",
        /// which the XML constructor parses back.
        /// </summary>
        public void Save(XmlNode parent, string name)
        {
            XmlElement node = parent.OwnerDocument.CreateElement(name);
            node.SetAttribute("xmin", _xmin.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("xmax", _xmax.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("ymin", _ymin.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("ymax", _ymax.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("zmin", _zmin.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("zmax", _zmax.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(node);
        }

        public bool Empty
        {
            // Only XMin is tested. Setting XMin alone makes the box non-empty while the other
            // bounds stay NaN, and a box whose only NaN is XMin still counts as empty.
            get { return double.IsNaN(_xmin); }
        }
 
        public double XMin { get { return _xmin; } set { _xmin = value; } }
        public double XMax { get { return _xmax; } set { _xmax = value; } }
        public double YMin { get { return _ymin; } set { _ymin = value; } }
        public double YMax { get { return _ymax; } set { _ymax = value; } }
        public double ZMin { get { return _zmin; } set { _zmin = value; } }
        public double ZMax { get { return _zmax; } set { _zmax = value; } }
    }
}
