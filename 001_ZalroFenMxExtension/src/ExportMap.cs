using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ArcMapUI;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Contains settings for a map document and contains a list of layers to export
    /// </summary>
    [XmlPersist]
    public class ExportMap
    {
        #region Private Members
        /// <summary>
        /// The reference to the scene
        /// </summary>
        ExportScene _scene;

        /// <summary>
        /// The reference to the map document object
        /// </summary>
        IMap _map;

        /// <summary>
        /// The reference to the terrain layer
        /// </summary>
        ILayer _terrainLayer;
        /// <summary>
        /// The name retrieved from the map. Only updated when document is closing
        /// </summary>
        string _name;

        /// <summary>
        /// The unique ID of the terrain layer
        /// </summary>
        [XmlPersist]
        uint _terrainLayerID;

        /// <summary>
        /// The extent to export the map
        /// </summary>
        BoundingBox _exportExtent;

        /// <summary>
        /// The unique ID of this map
        /// </summary>
        uint _id;

        /// <summary>
        /// A value indicating whether this map should be exported
        /// </summary>
        bool _export;

        /// <summary>
        /// A value indicating whether the map is clipped to the terrain
        /// </summary>
        bool _clipToTerrain;

        /// <summary>
        /// The name of the elevation field in the layer used as terrain
        /// </summary>
        string _terrainHeightField = "";
        #endregion

        #region Public Constructors
        /// <summary>
        /// Creates a new ExportMap
        /// </summary>
        public ExportMap()
        {
        }

        /// <summary>
        /// Creates a new ExportMap
        /// </summary>
        /// <param name="map">The map the instance represents</param>
        /// <param name="id">The reference id to assign to this object</param>
        public ExportMap(IMap map, uint id)
        {
            // Requires a non-null map; its name is cached so Name still answers once the map
            // reference is dropped.
            _id = id;
            _map = map;
            _name = map.Name;
            // The map is cast to IActiveView to take its full extent, so the map object must
            // implement that interface.
            _exportExtent = new BoundingBox(((IActiveView)_map).FullExtent);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies this class.
        /// </summary>
        /// <returns>A copy of this class</returns>
        public ExportMap Clone()
        {
            // The export extent is not copied; setting Map on the copy creates a fresh one from
            // the map's full extent.
            ExportMap map = new ExportMap();

            map.Export = _export;
            map.ID = _id;
            map.Map = _map;
            map.Name = this.Name;
            map.Scene = _scene;
            // Reading TerrainLayer may resolve the layer through the scene and throw if a layer ID
            // is set but no scene is attached.
            map.TerrainLayer = TerrainLayer;
            // The ID is copied directly as well, so the copy keeps it even when the layer object
            // has not been resolved.
            map._terrainLayerID = _terrainLayerID;
            map.TerrainHeightField = _terrainHeightField;
            map.ClipToTerrain = _clipToTerrain;

            return map;
        }

        /// <summary>
        /// Sets the material names of all of the contained layer's materials to the proper name.
        /// </summary>
        public void SetMaterialNames()
        {
            foreach (ExportLayer layer in GetLayers())
            {
                layer.SetMaterialNames(Name);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the scene
        /// </summary>
        public ExportScene Scene
        {
            get { return _scene; }
            set { _scene = value; }
        }

        /// <summary>
        /// Gets or sets the export extent
        /// </summary>
        public BoundingBox ExportExtent
        {
            get { return _exportExtent; }
            set { _exportExtent = value; }
        }


        
        /// <summary>
        /// Get the reference for an export map.
        /// </summary>
        [XmlPersist]
        public uint ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets the name of the map
        /// </summary>
        [XmlPersist]
        public string Name
        {
            // While a map is attached its live name wins over the stored one; the stored name is
            // only used when the map is null.
            get
            {
                if (_map == null) return _name;
                return _map.Name;
            }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the map should be exported
        /// </summary>
        [XmlPersist]
        public bool Export
        {
            get { return _export; }
            set { _export = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the map is clipped to the terrain extent
        /// </summary>
        [XmlPersist]
        public bool ClipToTerrain
        {
            get { return _clipToTerrain; }
            set { _clipToTerrain = value; }
        }

        /// <summary>
        /// Gets or sets the map document that the settings represent
        /// </summary>
        public IMap Map
        {
            get { return _map; }
            set
            {
                _map = value;
                // The extent is only built the first time a map is assigned, so a later map keeps
                // the earlier extent; assigning no map builds none.
                if (_exportExtent == null && _map != null)
                {
                    _exportExtent = new BoundingBox(((IActiveView)_map).FullExtent);
                }
            }
        }

        /// <summary>
        /// Gets the collection of layers in the map
        /// </summary>
        /// <returns>The list of layers in the map</returns>
        public List<ExportLayer> GetLayers()
        {
            return GetLayers(false);
        }
        /// <summary>
        /// Gets the layers in the map
        /// </summary>
        /// <param name="exported">A value inicating whether to get exported layers, or layers that haven't been exported</param>
        /// <returns>The list of layers in the map</returns>
        public List<ExportLayer> GetLayers(bool exported)
        {
            List<ExportLayer> layers = new List<ExportLayer>();
            // A null map or a map with no layers gives an empty list.
            if (_map != null && _map.LayerCount > 0)
            {
                try
                {
                    ILayer layer;
                    // Passing null with recursion on walks every layer, including those nested in
                    // group layers.
                    IEnumLayer enumLayers = _map.get_Layers(null, true);
                    layer = enumLayers.Next();

                    while (layer != null)
                    {
                        Export3DLayerExt extension = Export3DLayerExt.GetLayerExtension(layer, false);

                        // Passing true for exported always yields an empty list, since the
                        // condition requires !exported.
                        if (extension != null && extension.ExportSettings != null && extension.ExportSettings.Export && !exported)
                        {
                            layers.Add(extension.ExportSettings);
                        }
                        layer = enumLayers.Next();
                    }
                }
                catch{}
            }

            return layers;
        }

        /// <summary>
        /// Gets or sets the terrain layer.
        /// </summary>
        public ILayer TerrainLayer
        {
            get
            {
                // ID zero means no terrain layer; a nonzero ID is resolved lazily through the
                // scene on first read and then cached.
                if (_terrainLayer == null && _terrainLayerID > 0)
                {
                    if (_scene == null) { throw new Exception("No scene information is available."); }
                    _terrainLayer = _scene.FindLayerByID(_terrainLayerID);
                }

                return _terrainLayer;
            }
            set
            {
                if (value == null)
                {
                    // Assigning null clears both the cached layer and its ID, so the lazy lookup
                    // does not bring it back.
                    _terrainLayer = null;
                    _terrainLayerID = 0;
                    return;
                }

                // Check for the layer extension
                Export3DLayerExt ext = Export3DLayerExt.GetLayerExtension(value);
                if (ext == null) { throw new ArgumentException("The terrain layer must support layer extensions."); }

                // Make sure this layer has an ID
                if (ext.LayerID == 0)
                {
                    if (_scene == null) { throw new Exception("No scene information is available."); }
                    ext.LayerID = _scene.GetNextLayerID();
                }

                _terrainLayer = value;
                _terrainLayerID = ext.LayerID;
            }
        }

        /// <summary>
        /// Gets or sets the Terrain Height Field
        /// </summary>
        [XmlPersist]
        public string TerrainHeightField
        {
            get { return _terrainHeightField; }
            set { _terrainHeightField = value; }
        }
        #endregion
    }
}
