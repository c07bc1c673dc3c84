/*
 * Keeps the 3D export settings for one ArcMap document: scene-wide fields marked XmlPersist, a
 * list of maps, and per-layer settings held on each layer's Export3DLayerExt rather than in this
 * object. Layers are told apart by a numeric ID on that extension, where 0 means none yet, and new
 * IDs come from scanning every layer of every map. The document reference is not persisted, so
 * Initialize must run before the ID methods or the Description default are used. Adding a map to
 * Maps points that map's Scene back here.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using System.Runtime.InteropServices;
using System.IO;
using ZalroFen.Shared;
using Microsoft.Win32;
using ESRI.ArcGIS.Framework;

namespace ZalroFen.MxExtension
{			
	[XmlPersist]
	public class ExportScene
    {
        #region Fields
        /// <summary>
        /// Set only by Initialize; FindLayerByID and GetNextLayerID read _doc.Maps and throw while
        /// it is null.
        /// </summary>
        private IMxDocument _doc;
        private List<ExportLayer> _layers;
        [XmlPersist]
        private Guid _sceneID;
        [XmlPersist]
        private ExportMapList _maps;
        [XmlPersist]
        private string _exportFileName = "";
        [XmlPersist]
        private bool _copyResources;
        [XmlPersist]
        private bool _copyData;
        [XmlPersist]
        private string _skybox = "Mountains";
        [XmlPersist]
        private string _author;
        [XmlPersist]
        private string _description;
        [XmlPersist]
        private bool _updateScene;

        #endregion

        #region Constructors

        /// <summary>
        /// The ItemAdded handler is hooked before any map can be added, so every map put into the
        /// list gets its Scene set to this object.
        /// </summary>
        public ExportScene()
		{
            _maps = new ExportMapList(this);
            _layers = new List<ExportLayer>();
            _sceneID = Guid.NewGuid();
            _maps.ItemAdded += new ListItemEventHandler<ExportMap>(Maps_ItemAdded);
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// Defaults apply only to null values, so an author or description already present, even an
        /// empty string, is kept; _doc is assigned first because the description default reads the
        /// document title.
        /// </summary>
        public void Initialize(IMxDocument document)
        {
            _doc = document;
            _maps.Initialize();
            if (_author == null)
                _author = Environment.UserName;
            if (_description == null)
                _description = string.Format("3D Scene created from {0}.", this.Document.Title);
        }

        #endregion

        #region Public Properties

        public IMxDocument MxDocument
        {
            get { return _doc; }
        }

        public IDocument Document
        {
            get { return (IDocument)_doc; }
        }

        public Guid SceneID
        {
            get { return _sceneID; }
        }

        public string Author
        {
            get { return _author; }
            set { _author = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public ExportMapList Maps
        {
            get { return _maps; }
        }

        /// <summary>
        /// C:\Out\scene.xml gives C:\Out and a bare file name gives an empty string; any exception
        /// from Path.GetDirectoryName, such as for illegal path characters, also yields an empty
        /// string.
        /// </summary>
        public string ExportPath
        {
            get
            {
                try
                {
                    return Path.GetDirectoryName(_exportFileName);
                }
                catch
                {
                    return "";
                }
            }
        }

        public string ExportFileName
        {
            get { return _exportFileName; }
            set { _exportFileName = value; }
        }

        public string Skybox
        {
            get { return _skybox; }
            set { _skybox = value; }
        }

        public bool CopyResources
        {
            get { return _copyResources; }
            set { _copyResources = value; }
        }

        public bool CopyData
        {
            get { return _copyData; }
            set { _copyData = value; }
        }

        public bool UpdateScene
        {
            get { return _updateScene; }
            set { _updateScene = value; }
        }

        #endregion

        #region Index functions

        /// <summary>
        /// Fills in the extension lazily: an ID of 0 gets the next free ID and missing settings get
        /// a new ExportLayer for the layer. Null comes back whenever GetLayerExtension yields no
        /// extension.
        /// </summary>
        public ExportLayer GetExportLayer(ILayer layer, bool addIfMissing)
        {            
            Export3DLayerExt ext = Export3DLayerExt.GetLayerExtension(layer, addIfMissing);
            if (ext != null)
            {
                if (ext.LayerID == 0)
                    ext.LayerID = GetNextLayerID();
                if (ext.ExportSettings == null)
                    ext.ExportSettings = new ExportLayer(layer);
                return ext.ExportSettings;
            }
            return null;
        }

        /// <summary>
        /// Null removes the extension, dropping the layer's ID with it. An ID already on the
        /// extension wins over layerSettings.ID; only an extension at 0 takes the settings' ID, or
        /// the next free ID when that is also 0.
        /// </summary>
        public void SetExportLayer(ILayer layer, ExportLayer layerSettings)
        {
            if (layerSettings == null)
            {
                Export3DLayerExt.RemoveLayerExtension(layer);
                return;
            }
            Export3DLayerExt ext = Export3DLayerExt.GetLayerExtension(layer, true);
            if (ext != null)
            {
                if (ext.LayerID == 0)
                {
                    if (layerSettings.ID == 0)
                        ext.LayerID = GetNextLayerID();
                    else
                        ext.LayerID = layerSettings.ID;
                }
                // Binds the settings to this layer before storing them, whatever layer they
                // referred to before.
                layerSettings.Layer = layer;
                ext.ExportSettings = layerSettings;
            }
        }

        /// <summary>
        /// Walks every map's layers with get_Layers(null, true), taking all layer types and
        /// descending into group layers, and returns the first whose extension carries the ID;
        /// layers without one are passed over without creating it.
        /// </summary>
        public ILayer FindLayerByID(uint id)
        {
            int i;
            IEnumLayer enumLayers;
            ILayer layer;
            IMap map;
            IMaps maps = _doc.Maps;

            for (i = 0; i < maps.Count; i++)
            {
                map = maps[i];
                enumLayers = map.get_Layers(null, true);
                layer = enumLayers.Next();
                while (layer != null)
                {
                    Export3DLayerExt ext = Export3DLayerExt.GetLayerExtension(layer, false);
                    if (ext != null && ext.LayerID == id)
                        return layer;
                    layer = enumLayers.Next();
                }
            }
            return null;
        }

        /// <summary>
        /// The first layer met with an ID keeps it and each later, different layer with that ID
        /// gets GetNextLayerID: with A and B both at 3 and a maximum of 5, A keeps 3 and B becomes
        /// 6. The ID is read again so the new value is recorded; ID 0 is ignored.
        /// </summary>
        public void EnsureUniqueLayerIDs()
        {
            Dictionary<uint, ILayer> seen = new Dictionary<uint, ILayer>();
            uint id;
            foreach (IMap map in ArcUtil.GetMaps(_doc))
            {
                foreach (ILayer layer in ArcUtil.GetLayers(map))
                {
                    id = Export3DLayerExt.GetLayerID(layer);
                    if (id > 0)
                    {
                        if (seen.ContainsKey(id) && seen[id] != layer)
                            Export3DLayerExt.SetLayerID(layer, GetNextLayerID());
                        id = Export3DLayerExt.GetLayerID(layer);
                        seen[id] = layer;
                    }
                }
            }
        }

        /// <summary>
        /// One more than the largest ID on any layer of any map: IDs 2 and 7 give 8, and no layers
        /// or only zero IDs give 1. Each call scans every layer.
        /// </summary>
        public uint GetNextLayerID()
        {
            int i;
            uint id;
            uint maximum = 0;
            IEnumLayer enumLayers;
            ILayer layer;
            IMap map;
            IMaps maps = _doc.Maps;

            for (i = 0; i < maps.Count; i++)
            {
                map = maps[i];
                enumLayers = map.get_Layers(null, true);
                layer = enumLayers.Next();
                while (layer != null)
                {
                    id = Export3DLayerExt.GetLayerID(layer);
                    if (id > maximum)
                        maximum = id;
                    layer = enumLayers.Next();
                }
            }
            return maximum + 1;
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Null items added to the list are skipped rather than dereferenced.
        /// </summary>
        private void Maps_ItemAdded(object sender, ListItemEventArgs<ExportMap> e)
        {
            if (e.Item != null)
                e.Item.Scene = this;
        }

        #endregion
    }
}
