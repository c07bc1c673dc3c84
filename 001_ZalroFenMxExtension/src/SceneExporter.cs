/*
 * Builds a 3D scene package from map documents and writes per-feature model files, terrain and
 * image height maps, layer images, material scripts and a scene.xml description that lists maps,
 * layers and extents. A full run goes Export → CreateMap → CreateTerrain → CreateLayers →
 * CreateLayer, which branches into CreateImageLayer or CreateFeatures. A partial run must call
 * BeginPartialUpdate, then ExportLayer any number of times, then FinishPartialUpdate; it writes
 * into a ".temp" package that replaces the original at the end. All steps share instance state:
 * the open package, the current map and its projection, the terrain grid and its bounds, the first
 * map and the cancel flag. Progress and cancellation go through events, and a declined
 * QueryContinue or Warning sets a sticky cancel flag that stops loops and leads to the output
 * being deleted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesRaster;

using ZalroFen.Shared;
using ESRI.ArcGIS.Framework;

namespace ZalroFen.MxExtension
{
  public partial class SceneExporter
  {
    /// <summary>
    /// Display name; ExportLayer passes it to DataExporter when data is copied during a partial
    /// update.
    /// </summary>
    private string _name;
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// Map currently being exported, set by CreateMap and ExportLayer; CreateLayer,
    /// CreateImageLayer, CreateFeatures and ExportLayerImage read its ClipToTerrain and
    /// TerrainLayer to decide whether to clip to the terrain.
    /// </summary>
    private ExportMap _map;
    private ExportScene _scene;
    /// <summary>
    /// Running union of terrain and image height-map bounds; Export writes it as the scene extent,
    /// and ExportLayer starts it empty for each layer.
    /// </summary>
    private BoundingBox _bounds;
    /// <summary>
    /// Terrain grid of the current map, replaced on every CreateTerrain call; models and height
    /// maps sample heights from it.
    /// </summary>
    private Terrain _terrain;
    private DataExporter _dataExporter;
    /// <summary>
    /// Envelope union built by the IEnvelope overload of CreateExtent; Export starts it empty.
    /// </summary>
    private IEnvelope _extent;
    /// <summary>
    /// Map's spatial reference taken with an "as" cast, so it is null when the map is not
    /// projected; every Projection built here targets it.
    /// </summary>
    private IProjectedCoordinateSystem _mapProj;
    int _triangleCount;
    /// <summary>
    /// Prefixes given out for feature model files, one entry added per GetModelFilePrefix call and
    /// one more by CreateLayer.
    /// </summary>
    List<string> _modelFilePrefixes;
    /// <summary>
    /// Extent of the current terrain grid in map coordinates, with z forced to 0 for flat terrain;
    /// when clipping is on, queries, height maps and screenshots are cut to it.
    /// </summary>
    BoundingBox _terrainBounds;
    private bool _deleteExistingFiles;
    public bool DeleteExistingFiles
    {
      get { return _deleteExistingFiles; }
      set { _deleteExistingFiles = value; }
    }
    /// <summary>
    /// Object IDs written by CreateFeatures, keyed by layer; Export and BeginPartialUpdate each
    /// replace it with an empty dictionary.
    /// </summary>
    private Dictionary<ExportLayer, List<uint>> _exportedIDs;

    private ResourceCopier _resourceCopier;

    /// <summary>
    /// Set by Continue or RaiseWarning when a handler declines; it stays set until the next Export
    /// or BeginPartialUpdate.
    /// </summary>
    private bool _cancelled;
    public bool Cancelled
    {
      get { return _cancelled; }
    }

    /// <summary>
    /// Package being written: the final file in Export, or the ".temp" copy in a partial update.
    /// </summary>
    ScenePackage _package;
    /// <summary>
    /// Scene description loaded by BeginPartialUpdate and edited by ExportLayer;
    /// FinishPartialUpdate saves it and sets it to null.
    /// </summary>
    SceneFile _file;
    /// <summary>
    /// First map of the scene; reference layers are exported only for it, and other maps reuse its
    /// layer entries.
    /// </summary>
    SceneFileMap _firstMap;
    /// <summary>
    /// Maps read from the file Export overwrites, so that layers with matching IDs keep their
    /// previous opacity.
    /// </summary>
    SceneFileMapCollection _existingMaps;

    public SceneExporter()
    {
      this._deleteExistingFiles = true;
      this._dataExporter = null;
      this._name = "3D Scene";
      this._modelFilePrefixes = new List<string>();
      this._terrainBounds = new BoundingBox();
    }

    /// <summary>
    /// Returns the stored list itself, so changes to it affect later calls; layers that were never
    /// feature-exported, such as image or reused reference layers, get a new empty list.
    /// </summary>
    public List<uint> GetExportedFeatures(ExportLayer layer)
    {
      if (this._exportedIDs != null && this._exportedIDs.ContainsKey(layer))
      {
        return this._exportedIDs[layer];
      }
      else
      {
        return new List<uint>();
      }
    }

    /// <summary>
    /// Full export that replaces any existing package at ExportFileName; on cancel the package is
    /// still closed and then deleted.
    /// </summary>
    public void Export(ExportScene scene)
    {
      this._exportedIDs = new Dictionary<ExportLayer, List<uint>>();
      this._scene = scene;
      this._triangleCount = 0;
      this._package = null;
      this._dataExporter = null;
      this._cancelled = false;
      this._firstMap = null;
      this._existingMaps = null;

      // Layer IDs key the GetByID lookups used for maps, layers and opacity templates, so they are
      // made unique before anything is written.
      this._scene.EnsureUniqueLayerIDs();

      ModelGenerator.BeginScene();

      // One progress step per exported layer plus one per exported map for its terrain; for
      // example, two exported maps with 3 and 1 exported layers give 6.
      int exportCount = GetExportCount(scene);
      OnProgressInit(new ProgressInitEventArgs(0, exportCount, "Exporting Scene", ""));

      if (ExportPreviewer.Instance != null)
      {
        ExportPreviewer.Instance.ClearLayers();
      }  
 
      try
      {
        // An empty envelope makes the first CreateExtent(IEnvelope) call clone instead of union,
        // and the empty box lets terrain and image bounds accumulate from nothing.
        _extent = new EnvelopeClass();
        _bounds = new BoundingBox();

        string fileName = scene.ExportFileName;
        SceneFile file = new SceneFile();

        //Check for existing scene...
        
        if (File.Exists(fileName))
        {
          // Any read failure is swallowed, so a damaged package still gets deleted and replaced;
          // in that case _existingMaps holds whatever was loaded, possibly an empty collection.
          try
          {
            ScenePackage existing = new ScenePackage(fileName);
            existing.Open();
            Stream stream = existing.GetFile("scene.xml");
            if (stream != null)
            {
              file.Load(stream);
            }
            existing.Close();
          }
          catch
          {
          }

          // Old maps are set aside so CreateMap can copy layer opacity by ID, and the map list is
          // cleared so only maps exported in this run are written.
          File.Delete(fileName);
          _existingMaps = file.Maps;
          file.Maps = new SceneFileMapCollection();
        }

        file.Author = scene.Author;
        file.Description = scene.Description;
        file.ID = scene.SceneID;
        file.Background = scene.Skybox;
        // The background is looked up in the library by skybox name; its camera offset is stored
        // only when the item is found.
        LibraryEnvironment env = (LibraryEnvironment)Library.MakeLibraryItem(@"Backgrounds\" + scene.Skybox);
        if (env != null)
        {
          file.BackgroundOffset = (float)env.CameraOffset;
        }

        // The new package is created at the same path after the old file was deleted.
        _package = new ScenePackage(fileName);
        _package.Create();

        if (scene.CopyData)
        {
          _dataExporter = new DataExporter(_package, "SceneData", true);
        }

        if (_scene.CopyResources)
        {
          _resourceCopier = new ResourceCopier(_package);
          if (env != null)
          {
            _resourceCopier.CopyBackground(env.Name);
          }
        }
        
        
        // Scene name comes from the analysis "Path" property: with a trailing backslash, as in
        // @"data\proj\", it is the folder name "proj"; otherwise it is the last path segment. Any
        // failure, including a null path, falls back to the document title.
        ZalroFenExtension extension = ZalroFenExtension.GetInstance(_scene.Document.Parent);
        if (extension != null && extension.GetAnalysis() != null)
        {
          try
          {
            file.Name = (string)extension.GetAnalysis().GetProperty("Path");
            if (file.Name.EndsWith(@"\"))
            {
              file.Name = Path.GetFileName(Path.GetDirectoryName(file.Name));
            }
            else
            {
              file.Name = Path.GetFileName(file.Name);
            }
          }
          catch
          {
            file.Name = scene.Document.Title;
          }
        }
        else
        {
          file.Name = scene.Document.Title;
        }

        // Continue is checked after every map, exported or not, so a cancel stops the loop;
        // CreateMap returns null when extent measurement was cancelled, and that map is left out.
        foreach (ExportMap map in scene.Maps)
        {
          if (map.Export)
          {
            SceneFileMap mapInfo = CreateMap(map);
            if (mapInfo != null)
            {
              file.Maps.Add(mapInfo);
            }
          }

          if (!Continue())
          {
            break;
          }
        }
        // By now _bounds holds the union of every terrain and image height-map extent merged in
        // CreateTerrain and CreateImageLayer.
        file.Extent = this.CreateExtent(_bounds);

        OnProgressUpdate(new ProgressUpdateEventArgs(-1, 0, "Saving scene file..."));
        // scene.xml is written after all model, height-map and image files; it is saved on cancel
        // too, before the whole package is deleted in the finally block.
        Stream sceneFileStream = _package.AddNewFile("scene.xml");
        file.Save(sceneFileStream);
      }
      finally
      {
        // Closing happens even when an exception propagates, and the package must be closed before
        // a cancelled file can be deleted.
        if (_package != null)
        {
          _package.Close();
        }

        OnProgressFinish(EventArgs.Empty);
        //Cleanup...
        if (_cancelled)
        {
          try
          {
            File.Delete(_package.Filename);
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Returns false, leaving _package null, when no exported file exists; ExportLayer and
    /// FinishPartialUpdate then throw. A load failure, including a scene with no maps at Maps[0],
    /// closes the temporary package and rethrows.
    /// </summary>
    public bool BeginPartialUpdate(ExportScene scene, int layerCount)
    {
      this._package = null;
      this._file = null;
      this._cancelled = false;
      this._exportedIDs = new Dictionary<ExportLayer, List<uint>>();

      this._scene = scene;
      this._scene.EnsureUniqueLayerIDs();

      OnProgressInit(new ProgressInitEventArgs(0, layerCount, "Exporting Scene", ""));

      if (File.Exists(scene.ExportFileName))
      {
        ScenePackage existingPackage = new ScenePackage(scene.ExportFileName);
        existingPackage.Open();

        // New content goes to a sibling ".temp" package; FinishPartialUpdate swaps it in, so the
        // original stays intact until then.
        _package = new ScenePackage(scene.ExportFileName + ".temp");
        _package.Create();
        try
        {
          _file = new SceneFile();
          _file.Load(existingPackage.GetFile("scene.xml"));
          _firstMap = _file.Maps[0];

          existingPackage.Close();

          if (_scene.CopyResources)
          {
            _resourceCopier = new ResourceCopier(_package);
          }

          this._scene = scene;
        }
        catch
        {
          _package.Close();
          throw;
        }

        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Requires a successful BeginPartialUpdate; otherwise it throws.
    /// </summary>
    public void FinishPartialUpdate()
    {
      if (_package != null)
      {

        OnProgressUpdate(new ProgressUpdateEventArgs(-1, 0, "Saving scene file..."));

        // The updated scene.xml is added before CopyAllFiles brings over the original package's
        // files into the temporary one.
        Stream sceneFileStream = _package.AddNewFile("scene.xml");
        _file.Save(sceneFileStream);
        _file = null;

        ScenePackage existingPackage = new ScenePackage(_scene.ExportFileName);
        existingPackage.Open();
        existingPackage.CopyAllFiles(_package);
        existingPackage.Close();
        _package.Close();

        // On cancel only the temporary file is deleted and the original stays. Otherwise the
        // original is deleted and the temporary file is renamed over it; failures of either step
        // are swallowed.
        if (_cancelled)
        {
          try
          {
            File.Delete(_package.Filename);
          }
          catch
          {
          }
        }
        else
        {
          try
          {
            File.Delete(_scene.ExportFileName);
          }
          catch
          {
          }

          try
          {
            File.Move(_package.Filename, _scene.ExportFileName);
          }
          catch
          {
          }
        }

        _package = null;
        OnProgressFinish(EventArgs.Empty);
      }
      else
      {
        throw new Exception("Partial update was not started.");
      }
    }

    /// <summary>
    /// Exports every feature of the layer, not just the selection.
    /// </summary>
    public void ExportLayer(ExportLayer layer)
    {
      ExportLayer(layer, false);
    }

    /// <summary>
    /// Replaces or adds one layer in the scene loaded by BeginPartialUpdate. The layer is marked
    /// for export so that, if its map is new, CreateMap includes it among the map's layers.
    /// </summary>
    public void ExportLayer(ExportLayer layer, bool selectedFeaturesOnly)
    {
      this._dataExporter = null;
      this._bounds = new BoundingBox();

      // _package is non-null only between a successful BeginPartialUpdate and FinishPartialUpdate.
      if (this._package != null)
      {
        layer.Export = true;

        OnProgressUpdate(new ProgressUpdateEventArgs(-1, 0, layer.Name));
        // The terrain grid was built for the map exported or updated last; another map builds its
        // own below.
        ExportMap map = this._scene.Maps.GetMapWithLayer(layer);
        if (map != this._map)
        {
          this._terrainBounds = new BoundingBox();
        }
        this._map = map;

        // A new data exporter is made for each call because _dataExporter is cleared at the start.
        if (_scene.CopyData)
        {
          this._dataExporter = new DataExporter(this._package, this._name, false);
        }

        if (this._map != null)
        {
          // Same setup as CreateMap: projection, material names, and an export extent taken from
          // the terrain dataset when clipping or measured from the layers otherwise. Measuring can
          // raise a warning that cancels.
          this._mapProj = this._map.Map.SpatialReference as IProjectedCoordinateSystem;

          this._map.SetMaterialNames();

          if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
          {
            IGeoDataset terrainDataset = (IGeoDataset)this._map.TerrainLayer;
            Projection proj = new Projection(terrainDataset.SpatialReference as IProjectedCoordinateSystem, 
                this._mapProj);
            this._map.ExportExtent = new BoundingBox(proj.Project(terrainDataset.Extent));
          }
          else
          {
            this.MeasureMapExtent(this._map);
          }

          if (!this._cancelled)
          {
            bool referenceLayers;
            // Reference layers are exported only in the map whose name matches the first map;
            // elsewhere CreateLayer reuses the first map's entry.
            if (this._map.Name == this._firstMap.Name)
            {
              referenceLayers = true;
            }
            else
            {
              referenceLayers = false;
            }

            _triangleCount = 0;

            // Maps are matched by ID; a map missing from the file goes through the full CreateMap,
            // which also writes its terrain height map.
            SceneFileMap mapInfo = this._file.Maps.GetByID(this._map.ID);

            //Not found (a new map)
            if (mapInfo == null)
            {
              mapInfo = this.CreateMap(this._map);
              this._file.Maps.Add(mapInfo);
            }
            else
            {
              // The terrain grid is rebuilt only when none is current for this map, and no new
              // height map is written for an existing map.
              if (this._terrainBounds == null || this._terrainBounds.Empty)
              {
                this.CreateTerrain(this._map, false);
              }
              this._mapProj = this._map.Map.SpatialReference as IProjectedCoordinateSystem;

              // The old entry is removed and passed as a template so its opacity carries over; the
              // new entry is appended, so a replaced layer moves to the end of the list.
              SceneFileLayer fileLayer = mapInfo.Layers.GetByID(layer.ID);
              if (fileLayer != null)
              {
                //Remove layer we are going to replace from list
                mapInfo.Layers.Remove(fileLayer);
              }
              SceneFileLayer fileLayerInfo = this.CreateLayer(layer, selectedFeaturesOnly, referenceLayers, fileLayer);
              mapInfo.Layers.Add(fileLayerInfo);
            }
          }
        }

        // One top-level step is reported even when the map was not found or the run was cancelled.
        OnProgressUpdate(new ProgressUpdateEventArgs(-1, 1, ""));
      }
      else
      {
        throw new Exception("Partial update was not started.");
      }
    }

    /// <summary>
    /// Order matters here: projection and ExportExtent must be set before CreateTerrain reads them,
    /// and the terrain must exist before layers sample _terrain and _terrainBounds. Returns null if
    /// measuring the extent was cancelled.
    /// </summary>
    private SceneFileMap CreateMap(ExportMap map)
    {
      OnProgressUpdate(new ProgressUpdateEventArgs(-1, -1, map.Name));

      this._map = map;
      this._mapProj = map.Map.SpatialReference as IProjectedCoordinateSystem;

      this._map.SetMaterialNames();

      // When clipping, the export extent is the terrain dataset's extent projected into map
      // coordinates.
      if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
      {
        IGeoDataset terrainDataset = (IGeoDataset)this._map.TerrainLayer;
        Projection proj = new Projection(terrainDataset.SpatialReference as IProjectedCoordinateSystem, this._mapProj);
        this._map.ExportExtent = new BoundingBox(proj.Project(terrainDataset.Extent));
      }
      else
      {
        this.MeasureMapExtent(this._map);
      }

      if (this._cancelled)
      {
        return null;
      }

      SceneFileMap mapInfo = new SceneFileMap();
      mapInfo.Name = this._map.Name;
      mapInfo.ID = this._map.ID;

      bool referenceLayers;
      // The first map built in a run becomes _firstMap and is the only one that exports reference
      // layers.
      if (this._firstMap == null)
      {
        this._firstMap = mapInfo;
        referenceLayers = true;
      }
      else
      {
        referenceLayers = false;
      }

      if (ExportPreviewer.Instance != null)
      {
        ExportPreviewer.Instance.MapProjection = this._mapProj;
      }

      // Units come from a case-insensitive match on the coordinate unit name, such as "Meter" →
      // meters or "Foot_US" → feet; other units, or a map that is not projected, leave Units
      // unset.
      if (this._mapProj != null)
      {
        string unit = this._mapProj.CoordinateUnit.Name.ToLower();
        if (unit.Contains("meter"))
        {
          mapInfo.Units = "meters";
        }
        else if (unit.Contains("feet") || unit.Contains("foot"))
        {
          mapInfo.Units = "feet";
        }
      }

      // The height map for the whole terrain is saved here.
      mapInfo.Terrain = this.CreateTerrain(map, true);

      if (this.Continue())
      {
        //See if we are updating a file.
        SceneFileMap existingMap = (_existingMaps == null ? null : _existingMaps.GetByID(map.ID));

        mapInfo.Layers = this.CreateLayers(map.GetLayers(), referenceLayers, existingMap);
      }

      return mapInfo;
    }

    /// <summary>
    /// Makes a new Terrain each call and updates _terrainBounds. With no terrain layer it builds a
    /// flat grid over the export extent at z 0; otherwise it builds from the layer's height field
    /// and relays its progress. When saveHeightMap is set, it writes the full grid under a unique
    /// "terrain_&lt;map&gt;" name.
    /// </summary>
    private SceneFileTerrain CreateTerrain(ExportMap map, bool saveHeightMap)
    {
      string heightMapFile = "";

      OnSubProgressUpdate(new ProgressUpdateEventArgs(-1, -1, "Exporting terrain..."));

      //Save terrain
      this._terrain = new Terrain();
      this._terrain.MapProjection = this._mapProj;

      SceneFileTerrain terrainInfo = new SceneFileTerrain();
      if (saveHeightMap)
      {
        heightMapFile = _package.GetUniqueName("terrain_" + map.Name, ".hm");
        terrainInfo.HeightMapFile = heightMapFile;
      }

      if (map.TerrainLayer == null)
      {
        IActiveView view = (IActiveView)this._map.Map;
        this._terrain.Extent = this._map.ExportExtent;
        this._terrain.BuildFlat();

        _terrainBounds = _terrain.Extent;
        _terrainBounds.Max.z = 0;
        _terrainBounds.Min.z = 0;
      }
      else
      {
        this._terrain.InitProgress += new EventHandler<ProgressInitEventArgs>(Terrain_InitProgress);
        this._terrain.UpdateProgress += new EventHandler<ProgressUpdateEventArgs>(Terrain_UpdateProgress);
        this._terrain.Build(map.TerrainLayer, map.TerrainHeightField, this._map.ExportExtent, map.ClipToTerrain);

        _terrainBounds = this._terrain.Extent;
      }

      // A null extent makes SaveHeightMap write the whole grid.
      if (saveHeightMap)
      {
        this.SaveHeightMap(null, this._terrain, heightMapFile, null);
      }

      terrainInfo.Extent = this.CreateExtent(_terrainBounds);

      // Terrain bounds feed the scene extent that Export writes.
      if (this._bounds != null)
      {
        _bounds.Merge(_terrainBounds);
      }
      OnProgressUpdate(new ProgressUpdateEventArgs(-1, 1, ""));

      return terrainInfo;
    }

    /// <summary>
    /// Only layers marked for export are written; each finds its template entry by ID in
    /// templateMap, and Continue is checked after each layer, exported or not.
    /// </summary>
    private SceneFileLayerCollection CreateLayers(List<ExportLayer> layers, bool referenceLayers, 
      SceneFileMap templateMap)
    {
      SceneFileLayerCollection fileLayers = new SceneFileLayerCollection();

      foreach (ExportLayer layer in layers)
      {
        if (layer.Export)
        {
          OnProgressUpdate(new ProgressUpdateEventArgs(-1, 0, this._map.Name + " - " + layer.Name));
          //Check to see if a layer with this ID exists.
          SceneFileLayer templateLayer = templateMap == null ? null : templateMap.Layers.GetByID(layer.ID);

          fileLayers.Add(CreateLayer(layer, false, referenceLayers, templateLayer));
          OnProgressUpdate(new ProgressUpdateEventArgs(-1, 1, this._map.Name + " - " + layer.Name));
        }

        if (!Continue())
        {
          break;
        }
      }

      return fileLayers;
    }


    /// <summary>
    /// Writes one layer entry. A reference layer in any map but the first reuses the first map's
    /// entry by name, without writing files. Any other layer is exported as an image or as
    /// per-feature models and records its data path. The reused entry is the same object as in the
    /// first map, so setting Opacity below also changes the first map's entry.
    /// </summary>
    private SceneFileLayer CreateLayer(ExportLayer layer, bool selectedFeaturesOnly, 
        bool referenceLayers, SceneFileLayer templateLayer)
    {
      SceneFileLayer fileLayerInfo = null;
      string layerDataPath;

      bool ReferenceLayer = this.IsReferenceLayer(layer.Layer);
      if (ReferenceLayer && !referenceLayers)
      {
        fileLayerInfo = this.GetReferenceFileLayer(layer);
      }
      else
      {
        if (_scene.CopyResources)
        {
          // Copying resources can give back a different layer object, which is used from here on.
          layer = _resourceCopier.CopyResources(layer);
        }

        BoundingBox bounds = new BoundingBox();
        // Converts from the layer's coordinate system to the map's; its Inverse turns terrain
        // bounds back into layer coordinates for queries.
        Projection proj = new Projection(layer.GetCoordinateSystem(), this._mapProj);

        // For template exports the library template's settings take the place of the layer's,
        // pointed at the real layer, so Name, ID and all settings below come from the template.
        if (layer.ExportType == ExportType.Template)
        {
          LayerTemplate template = Library.LoadTemplate(layer.Template);
          if (template == null)
          {
            throw new Exception(string.Format("Couldn't load template file '{0}'.", layer.Template));
          }

          //Temporarily set template layer.
          template.Settings.Layer = layer.Layer;
          layer = template.Settings;
        }


        fileLayerInfo = new SceneFileLayer();
        fileLayerInfo.Name = layer.Name;
        fileLayerInfo.ID = layer.ID;

        fileLayerInfo.Priority = (float)layer.Priority;

        if (layer.Layer is IFeatureLayer)
        {
          fileLayerInfo.LabelField = ((IFeatureLayer)layer.Layer).DisplayField;
          fileLayerInfo.LinkField = ((IHotlinkContainer)layer.Layer).HotlinkField;

          // Null fields become empty strings, so scene.xml always has a value for them.
          if (fileLayerInfo.LinkField == null)
          {
            fileLayerInfo.LinkField = "";
          }

          if (fileLayerInfo.LabelField == null)
          {
            fileLayerInfo.LabelField = "";
          }
        }

        OnSubProgressInit(new ProgressInitEventArgs(0, 1, "", "Analyzing layer..."));

        if (layer.ExportType == ExportType.Image ||
            layer.Layer is IRasterLayer)
        {
          OnSubProgressInit(new ProgressInitEventArgs(0, 1, "", "Exporting layer image..."));
        }
        else if (layer.Layer is IFeatureLayer && layer.ExportType != ExportType.Image)
        {
          // Features are counted first so sub-progress has a total; when clipping, only features
          // in the terrain bounds are counted, using the same filter as CreateFeatures.
          int total;

          total = 0;
          if (selectedFeaturesOnly)
          {
            if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
            {
              total = ArcUtil.CountSelectedFeatures((IFeatureLayer)layer.Layer, proj.Inverse(_terrainBounds));
            }
            else
            {
              total = ArcUtil.CountSelectedFeatures((IFeatureLayer)layer.Layer);
            }
          }
          else
          {
            IQueryFilter query = null;
            if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
            {
              query = ArcUtil.CreateSpatialQuery(proj.Inverse(_terrainBounds));
            }

            ICursor cursor = (ICursor) ((IFeatureLayer)layer.Layer).Search(query, true);
            total = ArcUtil.CountRecords(cursor);
          }

          OnSubProgressInit(new ProgressInitEventArgs(0, total, "", "Exporting features..."));
        }

        if (layer.ExportType == ExportType.Image ||
            layer.Layer is IRasterLayer)
        {
          fileLayerInfo.LayerType = SceneFileLayerType.Image;
          fileLayerInfo.CastsShadows = false;

          CreateImageLayer(layer, fileLayerInfo);
        }
        else
        {
          OnSubProgressInit(new ProgressInitEventArgs(0, 1, "", "Exporting features..."));

          // The layer's dataset extent, cut to the terrain when clipping, is the starting point,
          // and the model bounds are merged into it.
          if (layer.Layer is IGeoDataset)
          {
            IEnvelope env = ((IGeoDataset)layer.Layer).Extent;
            bounds = new BoundingBox(env);
            if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
            {
              bounds = bounds.GetIntersection(_terrainBounds);
            }
          }


          // The prefix is the layer name followed by its ID, for example "Roads" with ID 7 gives
          // "Roads7".
          string unqiueName = GetModelFilePrefix(layer);
          _modelFilePrefixes.Add(unqiueName);

          // Points, multipoints and polygons placed at their centroid become placed models without
          // shadows; everything else is extruded and casts shadows only when the layer has sides.
          if (
            layer.ShapeType == esriGeometryType.esriGeometryPoint ||
            layer.ShapeType == esriGeometryType.esriGeometryMultipoint ||
            (layer.ShapeType == esriGeometryType.esriGeometryPolygon && layer.UseCentroidOfPoly)
          )
          {
            fileLayerInfo.LayerType = SceneFileLayerType.ModelPoints;
            fileLayerInfo.CastsShadows = false;
          }
          else
          {
            fileLayerInfo.LayerType = SceneFileLayerType.Extruded;
            fileLayerInfo.CastsShadows = layer.HasSides();
          }

          BoundingBox layerBounds = this.CreateFeatures(layer, unqiueName, selectedFeaturesOnly);

          bounds.Merge(layerBounds);

          fileLayerInfo.Extent = this.CreateExtent(bounds);
          fileLayerInfo.Materials = CreateMaterials(layer);
          fileLayerInfo.ModelFilePrefix = unqiueName;
        }

        // The data path points at the copy in the package when data was copied; otherwise it is
        // the layer's original source path.
        if (_scene.CopyData && _dataExporter != null)
        {
          OnSubProgressInit(new ProgressInitEventArgs(0, 1, "", "Copying data..."));
          layerDataPath = _dataExporter.CopyLayerData(layer.Layer);
        }
        else
        {
          layerDataPath = layer.SourcePath;
        }

        fileLayerInfo.SourcePath = layerDataPath;
        this.OnSubProgressFinish(EventArgs.Empty);
      }

      // Without a template entry the layer keeps the default opacity of a new SceneFileLayer.
      if (templateLayer != null)
      {
        fileLayerInfo.Opacity = templateLayer.Opacity;
      }

      return fileLayerInfo;
    }

    /// <summary>
    /// Drapes an image over the terrain: it cuts a height map covering the layer extent, clipped to
    /// the terrain when clipping and spanning the terrain's z range, then exports the image. Flat
    /// terrain gets a 2×2 zero height map instead.
    /// </summary>
    private void CreateImageLayer(ExportLayer layer, SceneFileLayer fileLayer)
    {
      IEnvelope width;

      string heightMapName = _package.GetUniqueName(layer.Name, ".hm");
      fileLayer.HeightMapFile = heightMapName;
      width = layer.GetExtent(this._mapProj);

      BoundingBox heightBounds = new BoundingBox(width);

      if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
      {
        heightBounds = heightBounds.GetIntersection(_terrainBounds);
      }

      // The z range comes from the terrain, so the height-map bounds and SaveHeightMap's fallback
      // for missing heights use terrain heights.
      heightBounds.Min.z = _terrainBounds.Min.z;
      heightBounds.Max.z = _terrainBounds.Max.z;

      BoundingBox heightMapBounds;
      if (_terrain.Flat)
      {
        SaveFlatHeightMap(heightMapName);
        heightMapBounds = heightBounds;
      }
      else
      {
        heightMapBounds = this.SaveHeightMap(fileLayer, _terrain, heightMapName, heightBounds);
      }
      _bounds.Merge(heightMapBounds);

      string unqiueImageName;
      BoundingBox imageBounds;
      unqiueImageName = this.ExportLayerImage(layer, out imageBounds);

      // On flat terrain the image lies at z 0.
      if (_terrain.Flat)
      {
        imageBounds.Min.z = 0.0;
        imageBounds.Max.z = 0.0;
      }
      fileLayer.ImageFile = unqiueImageName;

      fileLayer.Extent = this.CreateExtent(imageBounds);
    }

    /// <summary>
    /// Writes one .dae model per feature and returns the union of the generated bounds. When
    /// clipping, both the query and the generator's clip envelope are the terrain bounds taken back
    /// into layer coordinates. A cancel stops the loop, but the IDs written so far are still
    /// recorded.
    /// </summary>
    private BoundingBox CreateFeatures(ExportLayer layer, string filePrefix, bool selectedFeaturesOnly)
    {
      ICursor curRows;

      BoundingBox b = new BoundingBox();
      DaeExporter exporter = new DaeExporter();

      ModelGenerator modelGenerator = new ModelGenerator();
      modelGenerator.Terrain = _terrain;
      modelGenerator.MapProjection = _mapProj;

      List<uint> exportedFeatures = new List<uint>();

      ISpatialFilter query = null;

      if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
      {
        Projection exportProj = new Projection(layer.GetCoordinateSystem(), this._mapProj);
        query = (ISpatialFilter)ArcUtil.CreateSpatialQuery(exportProj.Inverse(_terrainBounds));
        modelGenerator.ClipEnvelope = exportProj.Inverse(_terrainBounds).GetEnvelope();
      }

      // With selectedFeaturesOnly set, only the layer's current selection is searched, through the
      // same spatial filter.
      if (selectedFeaturesOnly)
      {

#pragma warning disable 168
        ((IFeatureSelection)layer.Layer).SelectionSet.Search(query, true, out curRows);
#pragma warning restore 168
      }
      else
      {
        curRows = (ICursor) ((IFeatureLayer)layer.Layer).Search(query, true);
      }

      if (curRows != null)
      {
        IRow row = curRows.NextRow();
        while (row != null && this.Continue())
        {
          IFeature feature = (IFeature)row;


          // A feature's file name uses its OID padded to eight digits, for example prefix "Roads7"
          // and OID 42 give "Roads7_00000042.dae".
          string unqiueName = string.Format("{0}_{1:00000000}.dae",
            filePrefix, feature.OID);

          Stream fileStream = _package.AddNewFile(unqiueName);


          ModelGenerator generator = modelGenerator;
          Model model = generator.GenerateFeature(
              this._scene, this._map, layer, feature);
          
          IPoint polyCenter = null;
          // A polygon placed at its centroid is anchored there. Z comes from the first vertex of
          // the first mesh, or 0 when that mesh has no vertices; with no meshes the centroid's Z
          // is left unchanged.
          if (layer.UseCentroidOfPoly && 
            feature.Shape.GeometryType == esriGeometryType.esriGeometryPolygon)
          {
            IArea area = (IArea)feature.Shape;
            polyCenter = area.Centroid;

            if (model.Meshes.Count > 0)
            {
              ModelMesh mesh = model.Meshes[0];
              if (mesh.Vertices.Count > 0)
              {
                Vertex vertex = mesh.Vertices[0];
                polyCenter.Z = vertex.pt.z;
              }
              else
              {
                polyCenter.Z = 0;
              }
            }
          }

          exporter.Export(model, fileStream, polyCenter);
          // Bounds are merged after every feature, so the result covers all exported models.
          b.Merge(generator.ExportedBounds);

          exportedFeatures.Add((uint)feature.OID);

          this.OnSubProgressUpdate(new ProgressUpdateEventArgs(-1, 1, ""));

          row = curRows.NextRow();
        }
      
        _exportedIDs[layer] = exportedFeatures;
      }

      // The cursor is released after the loop ends, including after a cancel.
      ArcUtil.ReleaseComObject(curRows);
      
      return b;
    }

    /// <summary>
    /// Only texture materials whose library material is a script get an entry; the sides and top of
    /// every active setting are checked separately.
    /// </summary>
    private SceneFileMaterialCollection CreateMaterials(ExportLayer layer)
    {
      SceneFileMaterialCollection materials = new SceneFileMaterialCollection();

      foreach (ExportSettings settings in layer.GetAllActiveSettings())
      {
        if (
          settings.Sides.Material.LibraryMaterial != null &&
          settings.Sides.Material.MaterialType == ExportMaterialType.Texture &&
          settings.Sides.Material.LibraryMaterial.MaterialType == LibraryMaterialType.Script
          )
        {
          materials.Add(CreateMaterial(settings.Sides.Material));
        }

        if (
          settings.Top.Material.LibraryMaterial != null &&
          settings.Top.Material.MaterialType == ExportMaterialType.Texture &&
          settings.Top.Material.LibraryMaterial.MaterialType == LibraryMaterialType.Script
          )
        {
          materials.Add(CreateMaterial(settings.Top.Material));
        }
      }

      return materials;
    }

    /// <summary>
    /// Writes "&lt;name&gt;.material" into the package, passing the skybox name with ".jpg" to the
    /// script writer.
    /// </summary>
    private SceneFileMaterial CreateMaterial(ExportMaterial material)
    {
      SceneFileMaterial mat = new SceneFileMaterial();
      mat.Name = material.Name;

      string scriptFileName = material.Name + ".material";
      Stream stream = _package.AddNewFile(scriptFileName);
      material.LibraryMaterial.SaveScript(stream, material.Name, this._scene.Skybox + ".jpg");

      mat.ScriptFile = scriptFileName;
      return mat;
    }

    /// <summary>
    /// Grows _extent to include the envelope, cloning it the first time so later unions do not
    /// change the caller's envelope, and returns the envelope's own extent.
    /// </summary>
    private SceneFileExtent CreateExtent(IEnvelope extent)
    {
      if (_extent.IsEmpty)
      {
        _extent = (IEnvelope)((IClone)extent).Clone();
      }
      else
      {
        _extent.Union(extent);
      }

      return new SceneFileExtent(extent.XMin, extent.XMax, extent.YMin, extent.YMax, 
        extent.ZMin, extent.ZMax);
    }

    /// <summary>
    /// A null or empty box gives a default SceneFileExtent.
    /// </summary>
    private SceneFileExtent CreateExtent(BoundingBox bounds)
    {
      if (bounds == null || bounds.Empty)
      {
        return new SceneFileExtent();
      }
      else
      {
        return new SceneFileExtent(bounds.Min.x, bounds.Max.x,
          bounds.Min.y, bounds.Max.y,
          bounds.Min.z, bounds.Max.z);
      }

    }

    private int GetExportCount(ExportScene scene)
    {
      int count = 0;
      foreach (ExportMap map in scene.Maps)
      {
        if (map.Export)
        {
          foreach (ExportLayer layer in map.GetLayers())
          {
            if (layer.Export)
            {
              count++;
            }
          }
          count++;  //Hmm... terrain counts as a layer.                    
        }
      }

      return count;
    }

    /// <summary>
    /// Copy copies the raster file and uses the layer's bounds. Screenshot renders the layer into a
    /// new PNG whose bounds are cut to the terrain, using the terrain bounds when they do not
    /// overlap. Any other type keeps the source path. Apart from Generate, the name returned is the
    /// file name only, without its directory.
    /// </summary>
    private string ExportLayerImage(ExportLayer layer, out BoundingBox imageBounds)
    {
      string layerImageFile = layer.SourcePath;
      if (layer.ImageType == ExportImageType.Copy)
      {
        layerImageFile = CopyLayerImage(layer);
        imageBounds = layer.GetBounds(this._mapProj);
      }
      else if (layer.ImageType == ExportImageType.Screenshot)
      {
        if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
        {
          imageBounds = layer.GetBounds(this._mapProj).GetIntersection(_terrainBounds);
        }
        else
        {
          imageBounds = layer.GetBounds(this._mapProj);
        }
        if (imageBounds.Empty)
        {
          imageBounds = _terrainBounds;
        }

        // A clipped screenshot's size is scaled by the clip's share of the layer, in the layer's own coordinates.
        IEnvelope clipRegion = null;
        if (this._map.ClipToTerrain && this._map.TerrainLayer != null)
        {
          // The clip region is the image bounds taken back into the layer's own spatial reference.
          clipRegion = new Projection(((IGeoDataset)layer.Layer).SpatialReference as IProjectedCoordinateSystem, this._mapProj).Inverse(imageBounds).GetEnvelope();
        }

        layerImageFile = _package.GetUniqueName(layer.Name, ".png");
        this.SaveLayerImage(layer.Layer, layerImageFile, Util.GetLayerImageSize(layer, clipRegion), imageBounds);
      }
      else
      {
        imageBounds = layer.GetBounds(this._mapProj);
      }

      // A still-empty bounds falls back to the layer's full bounds.
      if (layer.ImageType != ExportImageType.Generate)
      {
        if (imageBounds.Empty)
        {
          imageBounds = layer.GetBounds(this._mapProj);
        }
        layerImageFile = System.IO.Path.GetFileName(layerImageFile);
      }
      return layerImageFile;
    }

    /// <summary>
    /// Only raster layers with a known image extension are copied, under a unique name built from
    /// the source name and extension; anything else returns an empty name. UseRasterSize copies the
    /// file as it is, and otherwise it is resized to ImageSize.
    /// </summary>
    private string CopyLayerImage(ExportLayer info)
    {
      string layerImageFile = "";
      if (info.Layer is IRasterLayer)
      {
        string srcPath = info.SourcePath;
        layerImageFile = Path.GetFileNameWithoutExtension(srcPath);
        string srcExt = Path.GetExtension(srcPath);

        if (Util.IsKnownImageExt(srcExt))
        {
          layerImageFile = _package.GetUniqueName(layerImageFile, srcExt);

          if (info.UseRasterSize)
          {
            _package.CopyIntoPackage(srcPath, layerImageFile);
          }
          else
          {
            ResizeImage(srcPath, layerImageFile, info.ImageSize);
          }
        }
      }
      return layerImageFile;
    }

    /// <summary>
    /// Rescales bilinearly to a temporary file, copies that into the package and deletes it in all
    /// cases; it throws if loading, rescaling or saving fails.
    /// </summary>
    private void ResizeImage(string sourceFileName, string destName, Size destSize)
    {
      FreeImage image = new FreeImage(sourceFileName);
      if (!image.Loaded)
      {
        throw new Exception("Couldn't load image " + sourceFileName);
      }

      string tempFile = System.IO.Path.GetTempFileName();

      FreeImage rescaled = image.Rescale(destSize.Width, destSize.Height, FreeImage_Filter.FILTER_BILINEAR);
      try
      {
        if (!rescaled.Loaded)
        {
          throw new Exception("Couldn't resize image " + sourceFileName);
        }

        if (!rescaled.Save(tempFile))
        {
          throw new Exception("Couldn't save image " + tempFile);
        }

        _package.CopyIntoPackage(tempFile, destName);
      }
      finally
      {
        rescaled.Close();

        try
        {
          File.Delete(tempFile);
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Writes "HMF8", the column and row counts as ints, a double base height of 0, then
    /// columns×rows doubles row by row. A null extent, or one within epsilon of the terrain extent,
    /// writes the full grid and returns the terrain bounds; otherwise it writes a sub-grid and
    /// returns the extent.
    /// </summary>
    private BoundingBox SaveHeightMap(SceneFileLayer fileLayer, Terrain terrain, string fileName, BoundingBox extent)
    {
      BoundingBox heightMapBounds;
      BoundingBox heightMapInnerBounds;

      Stream stream = _package.AddNewFile(fileName);

      BinaryWriter sw = new BinaryWriter(stream);

      //Detect terrain sized height maps.
      if (extent != null && extent.WithinEpsilon(terrain.Extent))
      {
        extent = null;
      }

      int columns, rows;
      int minCol, maxCol, minRow, maxRow;
      if (extent == null)
      {
        rows = terrain.Rows; ;
        columns = terrain.Columns;
        minCol = 0;
        maxCol = terrain.Columns;
        minRow = 0;
        maxRow = terrain.Rows;

        heightMapBounds = new BoundingBox(terrain.Extent);
        heightMapInnerBounds = null;
      }
      else
      {
        // The max bounds are exclusive, so "+2" includes the node at the extent's max edge and the
        // one past it; for example GetColumn gives 3 and 7, so columns 3 through 8 are written, 6
        // in all. An edge that lies on the terrain's own edge stops at the grid end.
        minCol = terrain.GetColumn(extent.Min.x);
        if (extent.Max.x == terrain.Extent.Max.x)
        {
          maxCol = terrain.Columns;
        }
        else
        {
          maxCol = terrain.GetColumn(extent.Max.x) + 2;
        }

        minRow = terrain.GetRow(extent.Min.y);
        if (extent.Max.y == terrain.Extent.Max.y)
        {
          maxRow = terrain.Rows;
        }
        else
        {
          maxRow = terrain.GetRow(extent.Max.y) + 2;
        }

        columns = maxCol - minCol;
        rows = maxRow - minRow;

        heightMapBounds = new BoundingBox(extent);
        // The inner bounds run from the second to the second-last node, the part that lies exactly
        // on grid nodes; border nodes are moved onto the extent edges.
        heightMapInnerBounds = new BoundingBox(
          terrain.GetColX(minCol + 1),
          terrain.GetRowY(minRow + 1),
          extent.Min.z,
          terrain.GetColX(maxCol - 2),
          terrain.GetRowY(maxRow - 2),
          extent.Max.z);
      }

      sw.Write(Encoding.ASCII.GetBytes("HMF8"));
      sw.Write(columns);
      sw.Write(rows);
      double base_height = 0;
      sw.Write(base_height);

      double x, y;
      x = y = 0;

      double value;
      this.OnSubProgressInit(new ProgressInitEventArgs(0, rows, "", "Exporting terrain..."));
      for (int row = minRow; row < maxRow; row++)
      {
        for (int col = minCol; col < maxCol; col++)
        {
          if (extent != null)
          {
            // Border nodes are sampled at the exact extent edges with GetZ, so the height map's
            // outer edge matches the extent; a NaN sample becomes the extent's minimum z.
            if (row == minRow || row == maxRow - 1 || col == minCol || col == maxCol - 1)
            {
              if (col == minCol)
              {
                x = extent.Min.x;
              }
              else if (col == maxCol - 1)
              {
                x = extent.Max.x;
              }
              else
              {
                x = terrain.GetColX(col);
              }

              if (row == minRow)
              {
                y = extent.Min.y;
              }
              else if (row == maxRow - 1)
              {
                y = extent.Max.y;
              }
              else
              {
                y = terrain.GetRowY(row);
              }

              value = terrain.GetZ(x, y);

              if (Double.IsNaN(value))
              {
                value = extent.Min.z;
              }
            }
            else
            {
              value = terrain.GetNode(row, col).z;
            }
          }
          else
          {
            value = terrain.GetNode(row, col).z;
          }
          sw.Write(value);
        }

        this.OnSubProgressUpdate(new ProgressUpdateEventArgs(-1, 1, ""));
      }

      // A layer entry records both the outer and inner extents so its image can be placed on the
      // sub-grid.
      if (fileLayer != null)
      {
        fileLayer.OuterHeightMapExtent = this.CreateExtent(heightMapBounds);
        fileLayer.InnerHeightMapExtent = this.CreateExtent(heightMapInnerBounds);
      }

      return heightMapBounds;
    }

    /// <summary>
    /// Writes a 2×2 height map with every height 0, using the same header layout as SaveHeightMap.
    /// </summary>
    private void SaveFlatHeightMap(string fileName)
    {
      Stream stream = _package.AddNewFile(fileName);
      BinaryWriter sw = new BinaryWriter(stream);

      sw.Write(Encoding.ASCII.GetBytes("HMF8"));
      sw.Write(2);
      sw.Write(2);
      double base_height = 0;
      sw.Write(base_height);
      base_height = 0.0;

      sw.Write(base_height);
      sw.Write(base_height);
      sw.Write(base_height);
      sw.Write(base_height);
    }

    /// <summary>
    /// Also records the prefix in _modelFilePrefixes.
    /// </summary>
    private string GetModelFilePrefix(ExportLayer layer)
    {
      string unqiueName = layer.Name + layer.ID.ToString();

      _modelFilePrefixes.Add(unqiueName);

      return unqiueName;
    }

    /// <summary>
    /// Asks the analysis object, through late-bound calls, for this layer's entry and treats it as
    /// a reference layer when IsDynamic is false; no analysis, or any failure, gives false.
    /// </summary>
    private bool IsReferenceLayer(ILayer layer)
    {
      try
      {
        ZalroFenExtension extension = ZalroFenExtension.GetInstance(_scene.Document.Parent);
        ObjectWrapper analysis = extension.GetAnalysis();

        if (ObjectWrapper.IsNull(analysis) == false)
        {
          object layersObj = analysis.GetProperty("Layers");
          object layerObj = (new ObjectWrapper(layersObj)).ExecuteMethod("get_Item", layer);

          return (bool)(new ObjectWrapper(layerObj)).GetProperty("IsDynamic") == false;
        }
      }
      catch
      {
      }

      return false;
    }

    /// <summary>
    /// Matches by name, not ID, and returns the first match, or null when the first map has no such
    /// layer.
    /// </summary>
    private SceneFileLayer GetReferenceFileLayer(ExportLayer layer)
    {
      foreach (SceneFileLayer fileLayer in this._firstMap.Layers)
      {
        if (fileLayer.Name == layer.Name)
        {
          return fileLayer;
        }
      }

      return null;
    }

    /// <summary>
    /// Sets ExportExtent to the union of all the map's layers in map coordinates, exported or not.
    /// A layer wider or taller than 1,000,000 units, such as one 1,500,000 wide, raises a warning:
    /// accepting merges it, while declining cancels and stops measuring without merging it. An
    /// empty result falls back to the map view's full extent.
    /// </summary>
    public void MeasureMapExtent(ExportMap map)
    {
      BoundingBox box = new BoundingBox();

      foreach (ExportLayer layer in map.GetLayers())
      {
        BoundingBox layerBox = layer.GetBounds(map.Map.SpatialReference as IProjectedCoordinateSystem);

        if (layerBox.XSize > 1000000 || layerBox.YSize > 1000000)
        {
          string warning = String.Format(
            "The layer '{0}' has a very large extent which could cause unexpected behavior when viewing the scene.\n" +
            "It is recommended that you reduce the extent of this layer before including it in a 3D scene.\n" +
            "Do you want to continue exporting this scene?",
              layer.Name);

          if (!RaiseWarning(warning))
          {
            break;
          }
        }

        box.Merge(layerBox);
      }

      if (box.Empty)
      {
        box = new BoundingBox(((IActiveView)map.Map).FullExtent);
      }

      map.ExportExtent = box;
    }

    /// <summary>
    /// Relays a nested exporter's progress as sub-progress.
    /// </summary>
    void Export_ProgressInit(object sender, ProgressInitEventArgs e)
    {
      this.OnSubProgressInit(e);
    }

    void Export_ProgressUpdate(object sender, ProgressUpdateEventArgs e)
    {
      this.OnSubProgressUpdate(e);
    }

    void Export_ProgressFinish(object sender, EventArgs e)
    {
      this.OnSubProgressFinish(e);
    }

    /// <summary>
    /// CreateTerrain subscribes these so terrain building shows as sub-progress.
    /// </summary>
    void Terrain_UpdateProgress(object sender, ProgressUpdateEventArgs e)
    {
      this.OnSubProgressUpdate(e);
    }

    void Terrain_InitProgress(object sender, ProgressInitEventArgs e)
    {
      this.OnSubProgressInit(e);
    }

    #region Progress Event
    /// <summary>
    /// Top-level progress covers maps and layers, while the SubProgress events below cover the
    /// steps inside one layer or the terrain.
    /// </summary>
    public event EventHandler<ProgressInitEventArgs> ProgressInit;
    protected virtual void OnProgressInit(ProgressInitEventArgs e)
    {
      if (ProgressInit != null)
      {
        ProgressInit(this, e);
      }
    }

    public event EventHandler<ProgressUpdateEventArgs> ProgressUpdate;
    protected virtual void OnProgressUpdate(ProgressUpdateEventArgs e)
    {
      if (ProgressUpdate != null)
      {
        ProgressUpdate(this, e);
      }
    }

    public event EventHandler ProgressFinish;
    protected virtual void OnProgressFinish(EventArgs e)
    {
      if (ProgressFinish != null)
      {
        ProgressFinish(this, e);
      }
    }

    public event EventHandler<ProgressInitEventArgs> SubProgressInit;
    protected virtual void OnSubProgressInit(ProgressInitEventArgs e)
    {
      if (SubProgressInit != null)
      {
        SubProgressInit(this, e);
      }
    }
    public event EventHandler<ProgressUpdateEventArgs> SubProgressUpdate;
    protected virtual void OnSubProgressUpdate(ProgressUpdateEventArgs e)
    {
      if (SubProgressUpdate != null)
      {
        SubProgressUpdate(this, e);
      }
    }

    public event EventHandler SubProgressFinish;
    protected virtual void OnSubProgressFinish(EventArgs e)
    {
      if (SubProgressFinish != null)
      {
        SubProgressFinish(this, e);
      }
    }

    public event EventHandler<ContinueEventArgs> QueryContinue;
    protected virtual void OnContinue(ContinueEventArgs e)
    {
      if (QueryContinue != null)
      {
        QueryContinue(this, e);
      }
    }

    /// <summary>
    /// Handlers are asked only while not cancelled; once a handler declines, the flag stays set and
    /// later calls return false without raising the event.
    /// </summary>
    protected bool Continue()
    {
      if (!this._cancelled)
      {
        ContinueEventArgs args = new ContinueEventArgs();
        this.OnContinue(args);
        if (!args.Continue)
        {
          this._cancelled = true;
        }
      }

      return !this._cancelled;
    }

    #endregion Progress Event

    #region Warning Event

    public event EventHandler<ExportWarningEventArgs> Warning;
    protected virtual void OnWarning(ExportWarningEventArgs e)
    {
      if (Warning != null)
      {
        Warning(this, e);
      }
    }

    /// <summary>
    /// Returns whether the export goes on; a declined warning cancels the same way as Continue, and
    /// once cancelled the warning is not raised.
    /// </summary>
    protected bool RaiseWarning(string message)
    {
      if (!this._cancelled)
      {
        ExportWarningEventArgs args = new ExportWarningEventArgs(message);
        this.OnWarning(args);
        if (!args.Continue)
        {
          this._cancelled = true;
        }
      }

      return !this._cancelled;
    }
    #endregion Warning Event
  }
}
