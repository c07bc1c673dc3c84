/*
 * Holds one map of a scene file (its name, numeric ID, unit string, a terrain and a layer
 * collection) and converts them to and from a "Map" XML element. The XML constructor first runs
 * the parameterless one. Any attribute or child element that is absent therefore keeps its
 * default: units "meters" and fresh terrain and layer objects. Save writes the same shape back
 * under a given parent node, nesting terrain and layers through their own Save methods.
 */
using System.Diagnostics;
using System.Xml;

namespace ZalroFen.Shared {
    public class SceneFileMap {

        private string _name;
        private uint _id;
        private string _units;
        private SceneFileLayerCollection _layers;
        private SceneFileTerrain _terrain;

        public SceneFileMap() {
            _units = "meters";
            _terrain = new SceneFileTerrain();
            _layers = new SceneFileLayerCollection();
        }

        public SceneFileMap(XmlElement node)
            : this() {
            if (node.HasAttribute("name"))
                _name = node.GetAttribute("name");
            // A present but non-numeric or negative "id" attribute makes uint.Parse throw; an
            // absent one leaves the ID at 0.
            if (node.HasAttribute("id"))
                _id = uint.Parse(node.GetAttribute("id"));
            // Read map elements
            _units = SceneFile.GetChildText(node, "Unit", "meters");
            XmlElement child;
            child = SceneFile.GetChild(node, "Terrain");
            if (child != null)
                _terrain = new SceneFileTerrain(child);
            child = SceneFile.GetChild(node, "Layers");
            if (child != null)
                _layers = new SceneFileLayerCollection(child);
        }

        /// <summary>
        /// The parent must belong to a document, because the element is created through its
        /// OwnerDocument. Terrain is written whenever it is non-null, but layers only when the
        /// collection has at least one entry. The finished Map element is appended to the parent
        /// last.
        /// </summary>
        public void Save(XmlNode parent) {
            XmlElement node = parent.OwnerDocument.CreateElement("Map");
            // Save map attributes
            node.SetAttribute("name", _name);
            node.SetAttribute("id", _id.ToString());
            SceneFile.AddTextNode(node, "Unit", _units);
            // Save map elements
            if (_terrain != null)
                _terrain.Save(node);
            if (_layers.Count > 0)
                _layers.Save(node);
            // Append this node
            parent.AppendChild(node);
        }

        public string Name {
            [DebuggerStepThrough()]
            get {
                return _name;
            }
            [DebuggerStepThrough()]
            set {
                _name = value;
            }
        }

        public uint ID {
            [DebuggerStepThrough()]
            get {
                return _id;
            }
            [DebuggerStepThrough()]
            set {
                _id = value;
            }
        }

        public string Units {
            [DebuggerStepThrough()]
            get {
                return _units;
            }
            [DebuggerStepThrough()]
            set {
                _units = value;
            }
        }

        public SceneFileLayerCollection Layers {
            [DebuggerStepThrough()]
            get {
                return _layers;
            }
            [DebuggerStepThrough()]
            set {
                _layers = value;
            }
        }

        public SceneFileTerrain Terrain {
            [DebuggerStepThrough()]
            get {
                return _terrain;
            }
            [DebuggerStepThrough()]
            set {
                _terrain = value;
            }
        }

    }

}
