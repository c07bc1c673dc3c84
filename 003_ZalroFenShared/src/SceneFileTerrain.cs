/*
 * Describes a map's terrain: a model file, a height map file, an integer size and an extent, read
 * from and written to a "Terrain" element. Missing child elements keep the defaults from the
 * parameterless constructor: empty strings, a size of 0 and a new extent. Save writes only values
 * that carry information. It skips empty file names, a size that is not positive, and an extent
 * reporting Empty.
 */
using System.Diagnostics;
using System.Xml;

namespace ZalroFen.Shared {
    public class SceneFileTerrain {

        private string _modelFile;
        private string _heightMapFile;
        private int _size;
        private SceneFileExtent _extent;

        public SceneFileTerrain() {
            _modelFile = "";
            _heightMapFile = "";
            _size = 0;
            _extent = new SceneFileExtent();
        }

        public SceneFileTerrain(XmlElement node)
            : this() {
            // Read terrain elements
            _modelFile = SceneFile.GetChildText(node, "ModelFile", "");
            _heightMapFile = SceneFile.GetChildText(node, "HeightMapFile", "");
            // The current size, 0, is passed as fallback text, so a missing Size element gives 0.
            // Text that is present but not an integer makes int.Parse throw.
            _size = int.Parse(
                SceneFile.GetChildText(node, "Size", _size.ToString()));
            XmlNode child = SceneFile.GetChild(node, "Extent");
            if (child != null)
                _extent = new SceneFileExtent((XmlElement)child);
        }

        /// <summary>
        /// Because a size of 0 or less is not written, reading the element back gives 0 for a
        /// negative size.
        /// </summary>
        public void Save(XmlNode parent) {
            XmlElement node = parent.OwnerDocument.CreateElement("Terrain");
            // Save terrain elements
            if (!string.IsNullOrEmpty(_modelFile))
                SceneFile.AddTextNode(node, "ModelFile", _modelFile);
            if (!string.IsNullOrEmpty(_heightMapFile))
                SceneFile.AddTextNode(node, "HeightMapFile", _heightMapFile);
            if (_size > 0)
                SceneFile.AddTextNode(node, "Size", _size.ToString());
            if (!_extent.Empty) // Don't save empty extents
                _extent.Save(node, "Extent");
            parent.AppendChild(node);
        }

        public string ModelFile {
            [DebuggerStepThrough()]
            get {
                return _modelFile;
            }
            [DebuggerStepThrough()]
            set {
                _modelFile = value;
            }
        }

        public string HeightMapFile {
            [DebuggerStepThrough()]
            get {
                return _heightMapFile;
            }
            [DebuggerStepThrough()]
            set {
                _heightMapFile = value;
            }
        }

        public int Size {
            [DebuggerStepThrough()]
            get {
                return _size;
            }
            [DebuggerStepThrough()]
            set {
                _size = value;
            }
        }

        public SceneFileExtent Extent {
            [DebuggerStepThrough()]
            get {
                return _extent;
            }
            [DebuggerStepThrough()]
            set {
                _extent = value;
            }
        }

    }

}
