/*
 * Keeps a scene's maps as a list. It reads them from a node's direct "Map" child elements, writes
 * them back inside a new "Maps" element, and looks up maps or layers by ID.
 */
using System.Collections.Generic;
using System.Xml;

namespace ZalroFen.Shared {
    public class SceneFileMapCollection : List<SceneFileMap> {

        public SceneFileMapCollection() {
        }

        public SceneFileMapCollection(XmlNode node) {
            foreach (XmlNode child in node.ChildNodes) {
                if ((child.Name == "Map") && (child.NodeType == XmlNodeType.Element)) {
                    this.Add(new SceneFileMap((XmlElement)child));
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first map with a matching ID, or null; a later map with a
        /// duplicate ID is never returned.
        /// </summary>
        public SceneFileMap GetByID(uint id) {
            foreach (SceneFileMap map in this) {
                if (map.ID == id)
                    return map;
            }
            return null;
        }

        public void Save(XmlNode parent) {
            XmlElement node = parent.OwnerDocument.CreateElement("Maps");
            foreach (SceneFileMap map in this) {
                map.Save(node);
            }
            parent.AppendChild(node);
        }

        /// <summary>
        /// Asks each map's layer collection in list order, so a layer ID present in two maps
        /// resolves to the earlier map's layer.
        /// </summary>
        public SceneFileLayer FindLayerByID(uint id) {
            SceneFileLayer layer;
            foreach (SceneFileMap map in this) {
                layer = map.Layers.GetByID(id);
                if (layer != null) {
                    return layer;
                }
            }
            return null;
        }

    }

}
