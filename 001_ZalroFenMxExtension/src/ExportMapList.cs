using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// A list of per-map export settings kept in step with the maps of the scene's document.
    /// </summary>
    public class ExportMapList : UniqueList<ExportMap>
    {
        #region Private Members
        /// <summary>
        /// The parent scene
        /// </summary>
        ExportScene _Scene;
        #endregion
        #region Public Methods

        /// <summary>
        /// Creates a new ExportMapList
        /// </summary>
        /// <param name="scene">The parent scene</param>
        public ExportMapList(ExportScene scene)
        {
            _Scene = scene;
        }

        /// <summary>
        /// Initializes the list using the map document
        /// </summary>
        public void Initialize()
        {
            ExportMap expMap;
            int i;
            IMap map;
            IMaps maps; 
            
            bool newMaps = true;

            maps = _Scene.MxDocument.Maps;
            // Pairs saved entries with document maps by position only; entries beyond the shorter
            // of the two are left untouched.
            for (i = 0; i < maps.Count && i < Count; i++)
            {
                map = maps[i];

                expMap = (ExportMap)this[i];
                expMap.Scene = _Scene;
                expMap.Map = map;
                // A positive ID on any paired entry marks the list as already numbered.
                if (expMap.ID > 0) newMaps = false;
            }

            // If every paired entry has ID zero, all entries are renumbered by index so that each
            // gets a distinct ID.
            if (newMaps && Count > 0)
            {
                for (i = 0; i < Count; i++)
                {
                    expMap = this[i];
                    expMap.ID = (uint)i;
                }
            }
        }

        /// <summary>
        /// Orders the maps in sync with the documents ordring
        /// </summary>
        /// <param name="doc">The document to sync to</param>
        public void OrderMaps(IMxDocument doc)
        {
            int i;
            IMap map;

            // The old entries are moved aside so the list can be rebuilt in document order;
            // entries whose map is no longer in the document are dropped.
            List<ExportMap> maps = new List<ExportMap>();
            maps.AddRange(this);
            Clear();

            for (i = 0; i < doc.Maps.Count; i++)
            {
                map = doc.Maps[i];
                ExportMap expMap = null;
                foreach (ExportMap eMap in maps)
                {
                    if (eMap.Map == map)
                    {
                        expMap = eMap;
                        break;
                    }
                }
                if (expMap == null)
                {
                    // A map with no saved settings gets new settings under the lowest ID that
                    // neither the entries added so far nor the saved ones hold; these have no
                    // scene set and Export off.
                    uint id = 0;
                    while (maps.Exists(m => m.ID == id) || GetByID(id) != null) id++;
                    expMap = new ExportMap(map, id);
                }

                Add(expMap);
            }
        }

        /// <summary>
        /// Adds a map to the list
        /// </summary>
        /// <param name="map">The map to add</param>
        /// <returns>The mapped ExportMap</returns>
        public ExportMap AddExportMap(IMap map)
        {
            // Unlike maps added through OrderMaps, this one is attached to the scene and marked
            // for export at once.
            ExportMap expMap = new ExportMap(map, GetUniqueMapID());
            expMap.Scene = _Scene;
            expMap.Export = true;
            this.Add(expMap);
            return expMap;
        }

        /// <summary>
        /// Returns the ExportMap for a given IMap
        /// </summary>
        /// <param name="map">The map to return the ExportMap for</param>
        /// <returns>The ExportMap object for the given map</returns>
        public ExportMap GetExportMap(IMap map)
        {
            foreach (ExportMap expMap in this)
            {
                if (expMap.Map == map)
                {
                    return expMap;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the ExportMap for a given ExportLayer
        /// </summary>
        /// <param name="layer">The ExportLayer in the map</param>
        /// <returns>The ExportMap that contains the layer</returns>
        public ExportMap GetMapWithLayer(ExportLayer layer)
        {
            foreach (ExportMap expMap in this)
            {
                // Matches only maps where the layer is currently marked for export, since
                // GetLayers skips the rest.
                if (expMap.GetLayers().Contains(layer))
                {
                    return expMap;
                }
            }

            return null;
        }

        public ExportMap GetByID(uint id)
        {
            foreach (ExportMap emap in this)
            {
                if (emap.ID == id)
                {
                    return emap;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the lowest ID not in use, starting at zero; with IDs 0, 1 and 3 taken it returns
        /// 2.
        /// </summary>
        public uint GetUniqueMapID()
        {
            uint id = 0;
            while (GetByID(id) != null)
            {
                id++;
            }
            return id;
        }
        #endregion
    }
}
