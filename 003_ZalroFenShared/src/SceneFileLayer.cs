/*
 * Describes one layer of a scene file and converts it to and from a Layer XML element. The
 * description covers its name, id, type, source and data files, extents, materials and rendering
 * options. The XML constructor first applies the parameterless defaults and then overwrites each
 * value found in the element. Save always writes the core values but leaves out empty file names,
 * empty extents and a material collection with no entries; these load back as defaults. GetFiles
 * lists the data files the layer refers to, adding model files found in a folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO;

namespace ZalroFen.Shared
{
    public class SceneFileLayer
    {
        private SceneFileExtent _extent;
        private SceneFileExtent _innerHeightMapExtent;
        private SceneFileExtent _outerHeightMapExtent;
        private SceneFileMaterialCollection _materials;
        private uint _id;
        private string _modelFilePrefix;
        private string _name;
        private float _priority;
        private float _opacity;
        private string _sourcePath;
        private string _imageFile;
        private string _heightMapFile;
        private string _labelField;
        private string _linkField;
        private SceneFileLayerType _layerType;
        /// <summary>
        /// The parameterless constructor does not set this, so it starts false, while the XML
        /// constructor treats a missing CastsShadows element as true.
        /// </summary>
        private bool _castsShadows;

        public SceneFileLayer()
        {
            _extent = new SceneFileExtent();
            _innerHeightMapExtent = new SceneFileExtent();
            _outerHeightMapExtent = new SceneFileExtent();
            _id = 0;
            _name = "";
            _priority = 0.0f;
            _materials = new SceneFileMaterialCollection();
            _sourcePath = "";
            _modelFilePrefix = "";
            _imageFile = "";
            _heightMapFile = "";
            _labelField = "";
            _linkField = "";
            _opacity = 1.0f;
            // The three extents start empty (all NaN), so Save omits them unless they are filled
            // in.
            _layerType = SceneFileLayerType.Image; 
        }

        public SceneFileLayer(XmlElement node) : this()
        {
            XmlNode childNode;

            if (node.HasAttribute("name"))
                _name = node.GetAttribute("name");
            // A missing id attribute keeps 0. Otherwise uint.Parse throws on text that is not a
            // whole number in the uint range, such as "-1".
            if (node.HasAttribute("id"))
                _id = uint.Parse(node.GetAttribute("id"));
            // The default is passed as text and parsed back, so a missing Priority yields 0. Both
            // sides use the invariant culture.
            _priority = float.Parse(SceneFile.GetChildText(node, "Priority", _priority.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            // Each call passes the value set by this() as the fallback text.
            _sourcePath = SceneFile.GetChildText(node, "SourcePath", _sourcePath);
            _modelFilePrefix = SceneFile.GetChildText(node, "ModelFilePrefix", _modelFilePrefix);
            _imageFile = SceneFile.GetChildText(node, "ImageFile", _imageFile);
            _heightMapFile = SceneFile.GetChildText(node, "HeightMapFile", _heightMapFile);
            _labelField = SceneFile.GetChildText(node, "LabelField", _labelField);
            _linkField = SceneFile.GetChildText(node, "LinkField", _linkField);
            // The comparison ignores case, so "True" or "TRUE" give true, and any other text,
            // including "1" or "yes", gives false.
            _castsShadows = (SceneFile.GetChildText(node, "CastsShadows", "true").ToLower() == "true");
            // float.TryParse sets _opacity to 0 when it fails, so the reset below is needed to
            // keep the default of 1 for text such as "half".
            if (!float.TryParse(SceneFile.GetChildText(node, "Opacity", "1"), NumberStyles.Float, CultureInfo.InvariantCulture, out _opacity))
            {
                _opacity = 1.0f;
            }
            // Matches case-sensitively against the names Save writes through the enum's ToString;
            // any other text leaves the Image default from this().
            switch (SceneFile.GetChildText(node, "LayerType", "Image"))
            {
                case "Image": _layerType = SceneFileLayerType.Image; break;
                case "Extruded": _layerType = SceneFileLayerType.Extruded; break;
                case "ModelPoints": _layerType = SceneFileLayerType.ModelPoints; break;
            }

            // Each extent, and the material collection, is replaced only when its child element
            // exists; otherwise the value from this() stays. An Extent element that lacks one of
            // its six attributes throws in the extent constructor.
            childNode = SceneFile.GetChild(node, "Extent");
            if (childNode != null)
                _extent = new SceneFileExtent((XmlElement)childNode);

            childNode = SceneFile.GetChild(node, "InnerHeightMapExtent");
            if (childNode != null)
                _innerHeightMapExtent = new SceneFileExtent((XmlElement)childNode);

            childNode = SceneFile.GetChild(node, "OuterHeightMapExtent");
            if (childNode != null)
                _outerHeightMapExtent = new SceneFileExtent((XmlElement)childNode);

            childNode = SceneFile.GetChild(node, "Materials");
            if (childNode != null)
                _materials = new SceneFileMaterialCollection((XmlElement)childNode);
        }
        
        public void Save(XmlNode parent)
        {
            XmlElement layerNode;

            // The parent must be a node inside a document, because an XmlDocument's own
            // OwnerDocument is null.
            layerNode = parent.OwnerDocument.CreateElement("Layer");
            layerNode.SetAttribute("name", _name);
            layerNode.SetAttribute("id", _id.ToString());

            // Priority and Opacity use the invariant culture, so 0.5 is written as "0.5" and reads
            // back in the constructor on any locale. CastsShadows is lowercased to match its
            // reader.
            SceneFile.AddTextNode(layerNode, "Priority", _priority.ToString(CultureInfo.InvariantCulture));
            SceneFile.AddTextNode(layerNode, "SourcePath", _sourcePath);
            SceneFile.AddTextNode(layerNode, "LayerType", _layerType.ToString());
            SceneFile.AddTextNode(layerNode, "LabelField", _labelField);
            SceneFile.AddTextNode(layerNode, "LinkField", _linkField);
            SceneFile.AddTextNode(layerNode, "Opacity", _opacity.ToString(CultureInfo.InvariantCulture));
            SceneFile.AddTextNode(layerNode, "CastsShadows", _castsShadows.ToString().ToLower());

            // These three are written only when non-empty, and an absent element loads back as the
            // empty-string default.
            if (!string.IsNullOrEmpty(_modelFilePrefix))
                SceneFile.AddTextNode(layerNode, "ModelFilePrefix", _modelFilePrefix);
            if (!string.IsNullOrEmpty(_imageFile))
                SceneFile.AddTextNode(layerNode, "ImageFile", _imageFile);
            if (!string.IsNullOrEmpty(_heightMapFile))
                SceneFile.AddTextNode(layerNode, "HeightMapFile", _heightMapFile);

            // An empty extent is left out and loads back empty; an extent with only some fields
            // set is saved whole, NaN fields included.
            if (!_extent.Empty)
                _extent.Save(layerNode, "Extent");
            if (!_innerHeightMapExtent.Empty)
                _innerHeightMapExtent.Save(layerNode, "InnerHeightMapExtent");
            if (!_outerHeightMapExtent.Empty)
                _outerHeightMapExtent.Save(layerNode, "OuterHeightMapExtent");

            if (_materials.Count > 0)
                _materials.Save(layerNode);

            parent.AppendChild(layerNode);
        }
        
        public SceneFileExtent Extent { get { return _extent; } set { _extent = value; } }
        public SceneFileExtent InnerHeightMapExtent { get { return _innerHeightMapExtent; } set { _innerHeightMapExtent = value; } }
        public SceneFileExtent OuterHeightMapExtent { get { return _outerHeightMapExtent; } set { _outerHeightMapExtent = value; } }
        public uint ID { get { return _id; } set { _id = value; } }
        public string ModelFilePrefix { get { return _modelFilePrefix; } set { _modelFilePrefix = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public float Priority { get { return _priority; } set { _priority = value; } }
        public float Opacity { get { return _opacity; } set { _opacity = value; } }
        public SceneFileMaterialCollection Materials { get { return _materials; } set { _materials = value; } }
        public string SourcePath { get { return _sourcePath; } set { _sourcePath = value; } }
        public string LabelField { get { return _labelField; } set { _labelField = value; } }
        public string LinkField { get { return _linkField; } set { _linkField = value; } }
        public SceneFileLayerType LayerType { get { return _layerType; } set { _layerType = value; } }
        public string ImageFile { get { return _imageFile; } set { _imageFile = value; } }
        public string HeightMapFile { get { return _heightMapFile; } set { _heightMapFile = value; } }
        public bool CastsShadows { get { return _castsShadows; } set { _castsShadows = value; } }

        /// <summary>
        /// Returns the image and height-map names as stored, plus the bare names of files in the
        /// folder that match the model prefix. For the prefix "tree", "tree01.3ds" would be added.
        /// Stored names are not checked on disk, and a missing folder only skips the model search.
        /// </summary>
        public List<string> GetFiles(string folder)
        {
            List<string> filesList = new List<string>();
            if (!string.IsNullOrEmpty(_imageFile))
                filesList.Add(_imageFile);
            if (!string.IsNullOrEmpty(_heightMapFile))
                filesList.Add(_heightMapFile);
            if (!string.IsNullOrEmpty(_modelFilePrefix) && (Directory.Exists(folder)))
            {
                // Get a file list of all the model data
                DirectoryInfo di = new DirectoryInfo(folder);
                string searchString = string.Format("{0}*.3ds", _modelFilePrefix);
                FileInfo[] fi = di.GetFiles(searchString);
                foreach (FileInfo file in fi)
                {
                    filesList.Add(file.Name);
                }
            }
            return filesList;
        }
    }
}
