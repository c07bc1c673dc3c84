/*
 * Converts the features of a map layer into a Model of meshes and materials. Generate stores the
 * scene, map and layer, resets per-export state in InitializeExport, queries the layer, and sends
 * points and multipoints to CreatePoints and lines and polygons to CreateExtrusions;
 * GenerateFeature does the same for one feature. Model-file materials are de-duplicated within one
 * export through _modelNames and across generators through the static _sharedModelNames and name
 * counter, which only BeginScene resets. Colour and texture materials are de-duplicated per export
 * through _materials, while bounds and triangle counts accumulate as meshes are built.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ZalroFen.Shared;
using System.Collections.Generic;
using System.Drawing;

namespace ZalroFen.MxExtension {
    /// <summary>
    /// Always carries the same fixed message, optionally wrapping the exception that caused it.
    /// </summary>
    public class SceneFileNotFoundException : Exception {
        const string _defaultMessage = "The scene file was not found.";

        public SceneFileNotFoundException()
            : base(_defaultMessage) {
        }

        public SceneFileNotFoundException(Exception innerException)
            : base(_defaultMessage, innerException) {
        }
    }

    /// <summary>
    /// Carries a warning message and a Continue flag that starts as true, so a handler must set it
    /// to false to request a stop.
    /// </summary>
    public class ExportWarningEventArgs : EventArgs {
        private bool _continue;
        private string _message;

        public ExportWarningEventArgs(string message) {
            _message = message;
            _continue = true;
        }

        public string Message {
            get { return _message; }
        }

        public bool Continue {
            get { return _continue; }
            set { _continue = value; }
        }
    }

    /// <summary>
    /// Continue starts as true; a handler sets it to false to request a stop.
    /// </summary>
    public class ContinueEventArgs : EventArgs {
        private bool _continue;

        public ContinueEventArgs() {
            _continue = true;
        }

        public bool Continue {
            get { return _continue; }
            set { _continue = value; }
        }
    }

    public class ModelGenerator {
        /// <summary>
        /// Maps a lowercased model file path to its material name; it is static, so it is shared by
        /// every generator until BeginScene replaces it.
        /// </summary>
        static Dictionary<string, string> _sharedModelNames = new Dictionary<string, string>();
        /// <summary>
        /// Suffix for generated material names, shared across instances and incremented once per
        /// generated name.
        /// </summary>
        static int _nextMaterialID = 0;
        /// <summary>
        /// Optional attribute filter, applied to the feature query only when it is non-empty.
        /// </summary>
        private string _where = null;

        private ExportScene _scene;
        private ExportMap _map;
        private ExportLayer _layer;

        /// <summary>
        /// The material, model-name and file lists below are rebuilt by InitializeExport, so they
        /// describe only the current export.
        /// </summary>
        private List<string> _materialNames;
        private Dictionary<ExportMaterial, string> _materials;
        private Dictionary<string, string> _modelNames;
        private IProjectedCoordinateSystem _mapCoords;
        private BoundingBox _bounds;
        private int _triangleCount;
        /// <summary>
        /// Supplies heights for points whose z is 0; point exports always start at z 0, so it must
        /// be set before a point layer is exported.
        /// </summary>
        private Terrain _terrain;
        private Model _model;
        private List<string> _filesToCopy;
        private IEnvelope _clipEnvelope;

        /// <summary>
        /// Call once at the start of each scene so material numbering restarts at 0 and names
        /// cached from an earlier scene are dropped.
        /// </summary>
        public static void BeginScene() {
            _sharedModelNames = new Dictionary<string, string>();

            _nextMaterialID = 0;
        }

        public Terrain Terrain {
            get { return _terrain; }
            set { _terrain = value; }
        }

        public IProjectedCoordinateSystem MapProjection {
            get { return _mapCoords; }
            set { _mapCoords = value; }
        }

        /// <summary>
        /// Null when there is no layer, the layer is not a geodataset, or its spatial reference is
        /// not projected.
        /// </summary>
        private IProjectedCoordinateSystem LayerProjection {
            get {
                if (_layer != null && _layer.Layer is IGeoDataset) {
                    IGeoDataset geoData = (IGeoDataset)_layer.Layer;
                    return geoData.SpatialReference as IProjectedCoordinateSystem;
                } else {
                    return null;
                }
            }
        }

        public IEnvelope ClipEnvelope {
            get { return _clipEnvelope; }
            set { _clipEnvelope = value; }
        }

        public int ExportedTriangleCount {
            get { return _triangleCount; }
        }

        public BoundingBox ExportedBounds {
            get { return _bounds; }
        }

        public string WhereClause {
            get { return _where; }
            set { _where = value; }
        }

        /// <summary>
        /// Only feature layers add meshes; for any other layer, the model comes back empty apart
        /// from its units.
        /// </summary>
        public Model Generate(ExportScene scene, ExportMap map, ExportLayer layer) {
            _scene = scene;
            _map = map;
            _layer = layer;

            InitializeExport();

            CreateLayer();

            return _model;
        }

        /// <summary>
        /// Skips the query and sends the feature straight to CreateExtrusion, whatever its shape
        /// type; a null mesh (settings not in use) leaves the model empty.
        /// </summary>
        public Model GenerateFeature(ExportScene scene, ExportMap map, ExportLayer layer, IFeature feature)
        {
            _scene = scene;
            _map = map;
            _layer = layer;

            InitializeExport();

            ModelMesh mesh = CreateExtrusion(feature);
            if (mesh != null) {
                _model.Meshes.Add(mesh);
            }

            return _model;
        }

#region Private Methods

        /// <summary>
        /// Must run before any mesh is built, because one instance is reused across calls and the
        /// counters and lists would otherwise carry over. Only feet map units are labelled "feet";
        /// every other unit is labelled "meters".
        /// </summary>
        private void InitializeExport() {
            _materialNames = new List<string>();
            _materials = new Dictionary<ExportMaterial, string>();
            _modelNames = new Dictionary<string, string>();
            _model = new Model();
            _bounds = new BoundingBox();
            _filesToCopy = new List<string>();
            _triangleCount = 0;

            esriUnits units = _map.Map.MapUnits;
            switch (units) {
                case esriUnits.esriFeet:
                    _model.Units = "feet";
                    break;
                default:
                    _model.Units = "meters";
                    break;
            }
        }

        /// <summary>
        /// Passes no clip region, so the whole layer is queried, narrowed only by the where clause.
        /// </summary>
        private void CreateLayer() {
            if (_layer.Layer is IFeatureLayer) {
                CreateFeatureLayer(null);
            }
        }

        /// <summary>
        /// With no clip region, a plain query filter selects every feature; the where clause is
        /// applied on top of either filter. The cursor is recycling, so each feature is consumed
        /// before the next is fetched.
        /// </summary>
        private void CreateFeatureLayer(ClipRectangle clipRegion) {
            IQueryFilter filter;
            IFeatureCursor cursor;

            IFeatureLayer layer = (IFeatureLayer)_layer.Layer;

            if (clipRegion != null){
                filter = CreateSpatialFilter(clipRegion);
            } else {
                filter = new QueryFilterClass();
            }

            if (!String.IsNullOrEmpty(_where)) {
                filter.WhereClause = _where;
            }

            cursor = layer.Search(filter, true);
            CreateFeatures(cursor);
        }

        private void CreateFeatures(IFeatureCursor cursor) {
            IFeatureLayer layer = (IFeatureLayer)_layer.Layer;

            // Other shape types, such as multipatch, fall through and export nothing.
            switch (layer.FeatureClass.ShapeType) {
                case esriGeometryType.esriGeometryMultipoint:
                case esriGeometryType.esriGeometryPoint:
                    CreatePoints(cursor);
                    break;
                case esriGeometryType.esriGeometryPolygon:
                case esriGeometryType.esriGeometryPolyline:
                case esriGeometryType.esriGeometryLine:
                    CreateExtrusions(cursor);
                    break;
            }
        }

        private void CreateExtrusions(IFeatureCursor cursor) {
            ITinLayer tinlayer;

            if (_map.TerrainLayer is ITinLayer) {
                tinlayer = (ITinLayer)(_map.TerrainLayer);
                ITin tin = tinlayer.Dataset;
                IFunctionalSurface fsurf = (IFunctionalSurface)tin;
                IGeoDataset geoData = fsurf as IGeoDataset;
                if (geoData != null) {
                    ISpatialReference mapRef = geoData.SpatialReference;
                }
            } else {
                tinlayer = null;
            }

            // Progress is reported once per feature, including features that produce no mesh.
            IFeature feature = cursor.NextFeature();
            while (feature != null) {
                ModelMesh mesh = CreateExtrusion(feature);
                if (mesh != null) {
                    _model.Meshes.Add(mesh);
                }

                OnProgressUpdate(new ProgressUpdateEventArgs(-1, 1, _layer.Name));

                feature = cursor.NextFeature();
            }
        }

        /// <summary>
        /// Configures a GeometryBuilder with both projections, the terrain and the clip envelope,
        /// then builds geometries from the feature's settings. Returns null when the settings are
        /// not in use. Every geometry becomes either a placed model or triangles in one shared
        /// vertex list, grouped by material.
        /// </summary>
        private ModelMesh CreateExtrusion(IFeature feature) {
            ModelMesh mesh;
            GeometryBuilder builder;

            builder = new GeometryBuilder();
            builder.MapProjection = _mapCoords;
            builder.Terrain = _terrain;
            builder.LayerProjection = this.LayerProjection;
            builder.ClipEnvelope = _clipEnvelope;

            List<Geometry> geoms;
            ExportSettings settings = _layer.GetSettings(feature);
            if (settings.UseSettings) {
                geoms = builder.Build(feature, settings, _layer.UseCentroidOfPoly);

                List<Vertex> pts;
                List<Vertex> allPts = new List<Vertex>();
                List<ModelFace> faces;
                Dictionary<ExportMaterial, List<ModelFace>> matFaces = new Dictionary<ExportMaterial, List<ModelFace>>();
                string matName;
                ExportMaterial material;

                foreach (Geometry geometry in geoms) {
                    geometry.GetTriangles(out pts, out faces);
                    // A geometry with no faces, or any geometry in centroid mode, becomes a placed
                    // model: a model-file material with an empty face list, anchored at its first
                    // point.
                    if (faces.Count == 0 || _layer.UseCentroidOfPoly) {
                        string modelFile;
                        // Model-attribute layers read the model file from the feature; other
                        // export types use the file in the settings.
                        if (_layer.ExportType == ExportType.ModelAttribute) {
                            modelFile = _layer.GetModelFile(feature);
                        } else {
                            modelFile = settings.ModelFile;
                        }
                        matName = this.AddModelMaterial(modelFile);
                        material = new ExportMaterial();
                        material.Name = matName;
                        matFaces[material] = new List<ModelFace>();
                        if (geometry.Points.Count > 0) {
                            allPts.Add(geometry.Points[0]);
                        }
                    }  else {
                        // Offsets this geometry's face indices past the vertices already
                        // collected, so all geometries share one vertex list.
                        IncrementFaceIndices(faces, allPts.Count);
                        // For example, after a 4-vertex geometry, a next face (0,1,2) becomes
                        // (4,5,6) before its 3 vertices are appended.
                        allPts.AddRange(pts);

                        if (matFaces.ContainsKey(geometry.Material) == false) {
                            matFaces.Add(geometry.Material, new List<ModelFace>());
                        }
                        matFaces[geometry.Material].AddRange(faces);
                    }
                }

                // The overall bounds grow by every vertex, whether it belongs to triangles or
                // anchors a model.
                mesh = CreateMesh(allPts, matFaces, feature, settings);

                foreach (Vertex pt in allPts) {
                    _bounds.Include(pt.pt);
                }
                return mesh;
            }
            return null;
        }

        /// <summary>
        /// Registers the model materials for the layer's export type first, then builds one mesh
        /// per feature: coordinates are projected into the map projection, z is filled from the
        /// terrain, and the mesh gets one model-file submesh plus a uniform scale. Vertices carry
        /// positions only, with no faces.
        /// </summary>
        private void CreatePoints(IFeatureCursor cursor) {
            IFeature feature;
            Projection proj;
            IGeometry geom;
            IPoint shapePoint;
            IPointCollection pntColl;
            Vector3 pt;
            int i;
            string layerID;
            string modelFile;
            List<Vector3> points = new List<Vector3>();

            proj = new Projection(this.LayerProjection, this.MapProjection);

            if (_layer.ExportType == ExportType.Single) {
                AddModelMaterial(_layer.Settings.ModelFile);
            } else if (_layer.ExportType == ExportType.FieldMap) {
                foreach (ExportSettings settings in _layer.SettingsMap.Values) {
                    AddModelMaterial(settings.ModelFile);
                }
            } else if (_layer.ExportType == ExportType.Random) {
                foreach (ExportSettings settings in _layer.RandomChoices) {
                    AddModelMaterial(settings.ModelFile);
                }
            }

            ExportSettings settings2;
            feature = cursor.NextFeature();
            while (feature != null) {
                settings2 = _layer.GetSettings(feature);

                // The list is reused for each feature, so it is cleared first.
                points.Clear();

                geom = feature.Shape;
                if (geom is IPointCollection) {
                    pntColl = (IPointCollection)geom;
                    for (i = 0; i < pntColl.PointCount; i++) {
                        shapePoint = pntColl.get_Point(i);

                        pt = new Vector3(shapePoint.X, shapePoint.Y, 0);
                        // Project is called for its effect on pt; its return value is not used.
                        proj.Project(pt);

                        points.Add(pt);
                    }
                } else if (geom is IPoint) {
                    shapePoint = (IPoint)geom;
                    pt = new Vector3(shapePoint.X, shapePoint.Y, 0);
                    proj.Project(pt);

                    points.Add(pt);
                }

                // Features with no usable points get no mesh but are still counted in progress.
                if (points.Count > 0) {
                    layerID = feature.OID.ToString();
                    SetZCoords(points);

                    // The feature's model file (its attribute for a model-attribute layer) gets
                    // the material registered for it, registering it if the loop above did not.
                    modelFile = AddModelMaterial(_layer.GetModelFile(feature));
                    ModelMesh mesh = new ModelMesh(layerID);
                    ModelSubmesh submesh = new ModelSubmesh();
                    submesh.Material = modelFile;
                    mesh.Submeshes.Add(submesh);

                    // Scale comes from the feature's own settings, so it can differ per feature.
                    double scale = settings2.GetModelScale(feature);

                    mesh.Transform.Scale = new Vector3(scale, scale, scale);
                    foreach (Vector3 pnt in points) {
                        mesh.Vertices.Add(new Vertex(pnt));
                    }

                    _model.Meshes.Add(mesh);
                }

                OnProgressUpdate(new ProgressUpdateEventArgs(-1, 1, _layer.Name));
                feature = cursor.NextFeature();
            }
        }

        /// <summary>
        /// Builds the mesh for one feature in one of two forms. A single vertex with a single
        /// material is a placed model: its faces are copied, and one submesh points at vertex 0
        /// with scale, rotation and offset. Otherwise faces from all materials are concatenated,
        /// and each material gets a submesh listing its face indices.
        /// </summary>
        private ModelMesh CreateMesh(List<Vertex> points, Dictionary<ExportMaterial, List<ModelFace>> materialFaces, 
                                     IFeature feature, ExportSettings settings) {
            List<ModelFace> faces, shapeFaces;
            Dictionary<ExportMaterial, List<int>> matFaceIndices = new Dictionary<ExportMaterial, List<int>>();

            shapeFaces = new List<ModelFace>();

            ModelMesh mesh = new ModelMesh(feature.OID.ToString());

            mesh.Vertices = points;


            if (points.Count == 1 && materialFaces.Count == 1) {
                ExportMaterial mat = null;
                foreach (ExportMaterial keyMat in materialFaces.Keys) {
                    mat = keyMat;
                    break;
                }
 
                if (mat != null) {
                    faces = materialFaces[mat];
                    mesh.Faces = MakeModelFaces(faces);

                    ModelSubmesh submesh = new ModelSubmesh();
                    submesh.Material = mat.Name;
                    submesh.Points = Util.CreateIndexList(0, points.Count);

                    mesh.Submeshes.Add(submesh);
                }

                // The one scale value is applied to all three axes.
                double scaleY = settings.GetModelScale(feature);
                double orientation = settings.GetModelOrientation(feature);

                //reverse sense of the orientation
                double rot = 360.0 - orientation;
                mesh.Transform.Scale.Set(scaleY, scaleY, scaleY);
                mesh.Transform.RotationZ = rot;
                mesh.Transform.Position = settings.ModelOffset.GetOffset(feature);
            } else { //non-single point export
                foreach (ExportMaterial mat in materialFaces.Keys) {
                    faces = materialFaces[mat];
                    // For example, material A with 3 faces and then B with 2 give A indices
                    // starting at 0 and B indices starting at 3, assuming CreateIndexList(start,
                    // count).
                    matFaceIndices[mat] = Util.CreateIndexList(shapeFaces.Count, faces.Count);
                    shapeFaces.AddRange(faces);
                }

                mesh.Faces = MakeModelFaces(shapeFaces);
                // Only triangle meshes add to the count; placed models add nothing.
                _triangleCount += shapeFaces.Count;

                foreach (ExportMaterial mat in matFaceIndices.Keys) {
                    ModelSubmesh submesh = new ModelSubmesh();
                    // AddMaterial registers each colour or texture material once per export and
                    // returns its name.
                    submesh.Material = AddMaterial(mat);
                    submesh.Faces = matFaceIndices[mat];

                    mesh.Submeshes.Add(submesh);
                }

                mesh.Vertices = points;
            }

            return mesh;
        }

        /// <summary>
        /// Records the material under the lowercased file name. A library path is kept as given
        /// when resources are copied and resolved to a full path otherwise; other paths are kept
        /// unchanged.
        /// </summary>
        private void AddModelMaterial(string name, string filename) {
            _materialNames.Add(name);
            _modelNames[filename.ToLower()] = name;
            ModelMaterial mat = new ModelMaterial(name);

            if (Library.IsLibraryPath(filename)) {
                if (_scene.CopyResources) {
                    mat.File = filename;
                } else {
                    mat.File = Library.GetFullPath(filename);
                }
            } else {
                mat.File = filename;
            }

            _model.Materials.Add(mat);
        }

        /// <summary>
        /// Returns a material name for a model file, matched case-insensitively; modelFile must not
        /// be null. It looks first in this export's names, then in the scene-wide names; only a
        /// file never seen gets a new name from its file name plus the counter. For example,
        /// "C:\m\tree.3ds" with counter 0 becomes "tree.3ds0" before GetValidMaterialName. Reusing
        /// a scene-wide name still adds the material to this model. When resources are copied, the
        /// material file is reduced to the bare file name.
        /// </summary>
        private string AddModelMaterial(string modelFile) {
            string matName;

            string filename = modelFile;
            if (_modelNames.ContainsKey(filename.ToLower())) {
                matName = _modelNames[filename.ToLower()];
            } else {
                if (_sharedModelNames.ContainsKey(filename.ToLower())) {
                    matName = _sharedModelNames[filename.ToLower()];
                } else {
                    matName = GetUniqueMaterialName(Path.GetFileName(filename));
                    _sharedModelNames.Add(filename.ToLower(), matName);
                }

                if (_scene.CopyResources) {
                    filename = Path.GetFileName(filename);
                }
                AddModelMaterial(matName, filename);
                // Looked up above by the file as given, so it is found again under that key.
                _modelNames[modelFile.ToLower()] = matName;
            }

            return matName;
        }

        /// <summary>
        /// De-duplicates by ExportMaterial key and uses the material's own Name, which is not made
        /// unique here.
        /// </summary>
        private string AddMaterial(ExportMaterial material) {
            if (_materials.ContainsKey(material)) {
                return _materials[material];
            }

            string matName = material.Name;
            _materials.Add(material, matName);
            _materialNames.Add(matName);
            ModelMaterial mat = CreateMaterial(material, matName);
            _model.Materials.Add(mat);

            return matName;
        }

        /// <summary>
        /// Colour materials get the colour as diffuse with black ambient; textures get black
        /// ambient and diffuse plus the texture file. Any other type gets only a name.
        /// </summary>
        private ModelMaterial CreateMaterial(ExportMaterial material, string name) {
            ModelMaterial mat = new ModelMaterial(name);

            if (material.MaterialType == ExportMaterialType.Color) {
                mat.Diffuse = material.Color;
                mat.Ambient = Color.Black;
            } else if (material.MaterialType == ExportMaterialType.Texture) {
                mat.Ambient = Color.Black;
                mat.Diffuse = Color.Black;

                // When resources are copied, the location is kept as given; otherwise a library
                // path is resolved to a full path.
                if (_scene.CopyResources) {
                    mat.File = material.LibraryMaterial.Location;
                } else {
                    if (Library.IsLibraryPath(material.LibraryMaterial.Location)) {
                        mat.File = Library.GetFullPath(material.LibraryMaterial.Location);
                    } else {
                        mat.File = material.LibraryMaterial.Location;
                    }
                }
            }

            return mat;
        }

        /// <summary>
        /// Each call advances the shared counter, so two bases never share a suffix within one
        /// scene.
        /// </summary>
        private string GetUniqueMaterialName(string baseName) {
            string matName = baseName + _nextMaterialID.ToString();
            matName = Util.GetValidMaterialName(matName);
            _nextMaterialID++;

            return matName;
        }

        /// <summary>
        /// Changes the given points in place: only z exactly 0 is replaced by the terrain height,
        /// so a real elevation of 0 is also replaced. Returns the bounds of the adjusted points.
        /// </summary>
        private BoundingBox SetZCoords(List<Vector3> points) {
            BoundingBox bounds = new BoundingBox();
            foreach (Vector3 pt in points) {
                if (pt.z == 0) {
                    pt.z = _terrain.GetZ(pt.x, pt.y);
                }
                bounds.Include(pt);
            }
            return bounds;
        }

        private void IncrementFaceIndices(List<ModelFace> faces, int delta) {
            foreach (ModelFace face in faces) {
                face.A = face.A + delta;
                face.B = face.B + delta;
                face.C = face.C + delta;
            }
        }

        /// <summary>
        /// IncludePartial selects features that touch the rectangle; otherwise only features the
        /// rectangle wholly contains are selected. The clip rectangle is used directly as the query
        /// geometry.
        /// </summary>
        private ISpatialFilter CreateSpatialFilter(ClipRectangle clip) {
            ISpatialFilter filter;

            filter = new SpatialFilterClass();
            if (clip != null) { // this setting is to export defined extents only
                filter.Geometry = (IGeometry)clip;
                if (clip.IncludePartial) {
                    filter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                } else {
                    filter.SpatialRel = esriSpatialRelEnum.esriSpatialRelContains;
                }
            }

            return filter;
        }

        /// <summary>
        /// Copies each face, so the mesh does not share ModelFace objects with the per-material
        /// lists.
        /// </summary>
        private List<ModelFace> MakeModelFaces(List<ModelFace> shapeFaces) {
            List<ModelFace> modelFaces = new List<ModelFace>();

            foreach (ModelFace face in shapeFaces) {
                modelFaces.Add(new ModelFace(face.A, face.B, face.C));
            }

            return modelFaces;
        }

#endregion

#region Events

        /// <summary>
        /// Each raiser invokes its handlers only when at least one is attached.
        /// </summary>
        public event EventHandler<ProgressInitEventArgs> ProgressInit;
        protected virtual void OnProgressInit(ProgressInitEventArgs e) {
            if (ProgressInit != null)
                ProgressInit(this, e);
        }

        /// <summary>
        /// Raised once per feature by both the point and the extrusion loops, with the layer name.
        /// </summary>
        public event EventHandler<ProgressUpdateEventArgs> ProgressUpdate;
        protected virtual void OnProgressUpdate(ProgressUpdateEventArgs e) {
            if (ProgressUpdate != null)
                ProgressUpdate(this, e);
        }

        public event EventHandler ProgressFinish;
        protected virtual void OnProgressFinish(EventArgs e) {
            if (ProgressFinish != null)
                ProgressFinish(this, e);
        }

#endregion

    }
}
