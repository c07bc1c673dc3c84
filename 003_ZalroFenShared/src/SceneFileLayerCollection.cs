/*
 * A list of scene layers that loads from and saves to a Layers XML element, with lookup by layer
 * id.
 */
using System.Collections.Generic;

using System.Xml;

namespace ZalroFen.Shared
{
    public class SceneFileLayerCollection : List<SceneFileLayer>
    {
        public SceneFileLayerCollection()
        { }

        public SceneFileLayerCollection(XmlElement node) : base()
        {
            // Only element children named Layer are read; comments, text and other elements are
            // skipped.
            foreach (XmlNode child in node.ChildNodes)
                if ((child.Name == "Layer") && (child.NodeType == XmlNodeType.Element))
                    Add(new SceneFileLayer((XmlElement)child));
        }

        /// <summary>
        /// A linear search that returns the first layer with the given id, or null; when ids
        /// repeat, the later layers are never found.
        /// </summary>
        public SceneFileLayer GetByID(uint id)
        {
            foreach (SceneFileLayer layer in this)
            {
                if (layer.ID == id)
                    return layer;
            }
            return null;
        }

        public void Save(XmlNode parent)
        {
            // A Layers element is written even when the list is empty.
            XmlElement layersNode = parent.OwnerDocument.CreateElement("Layers");
            foreach (SceneFileLayer layer in this)
                layer.Save(layersNode);
            parent.AppendChild(layersNode);
        }
    }
}
