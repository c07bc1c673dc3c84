/*
 * Writes preview geometry into up to five named feature layers of a map: terrain points, terrain
 * triangles, feature polygons, feature lines and feature points. The constructor binds each layer
 * by its exact name. Every Add method returns early when its target layer is null. Otherwise it
 * builds ArcObjects geometry, making polygons through PolygonTriangleGenerator with the current
 * MapProjection, and hands the shapes to InsertFeatures, which writes them through one insert
 * cursor. ClearLayers deletes every feature from each bound layer.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ZalroFen.MxExtension
{
	public class ExportPreviewer {
		IFeatureLayer _terrainPointLayer;
		IFeatureLayer _terrainPolyLayer;
		IFeatureLayer _featurePolyLayer;
		IFeatureLayer _featureLineLayer;
		IFeatureLayer _featurePointLayer;
		IProjectedCoordinateSystem _mapProj;

		/// <summary>
		/// Shared static slot for callers to reach one previewer; the constructor does not assign
		/// it, so callers must set Instance themselves.
		/// </summary>
		static ExportPreviewer _instance;
		public static ExportPreviewer Instance {
			get { return _instance; }
			set { _instance  = value; }
		}


		/// <summary>
		/// If a name occurs more than once, the last matching layer wins. A matching layer that is
		/// not a feature layer becomes null through the as cast, and previews for it are then
		/// skipped.
		/// </summary>
		public ExportPreviewer(IMap map) {
			foreach (ILayer l in ArcUtil.GetLayers(map)) {
				if (l.Name == "ExportPreview") {
					_featurePolyLayer = l as IFeatureLayer;
				} else if (l.Name == "TerrainPointsPreview") {
					_terrainPointLayer = l as IFeatureLayer;
				} else if (l.Name == "TerrainPreview") {
					_terrainPolyLayer = l as IFeatureLayer;
				} else if (l.Name == "LinePreview") {
					_featureLineLayer = l as IFeatureLayer;
				} else if (l.Name == "PointsPreview") {
					_featurePointLayer = l as IFeatureLayer;
				}
			}
		}

        public IFeatureLayer TerrainPointLayer {
			get { return _terrainPointLayer; }
			set { _terrainPointLayer = value; }
		}

		public IFeatureLayer FeaturePolyLayer {
			get { return _featurePolyLayer; }
			set { _featurePolyLayer = value; }
		}

		public IFeatureLayer TerrainPolyLayer {
			get { return _terrainPolyLayer; }
			set { _terrainPolyLayer = value; }
		}

		public IFeatureLayer FeatureLineLayer {
			get { return _featureLineLayer; }
			set { _featureLineLayer = value; }
		}

		public IFeatureLayer FeaturePointLayer {
			get { return _featurePointLayer; }
			set { _featurePointLayer = value; }
		}

		public IProjectedCoordinateSystem MapProjection {
			get { return _mapProj; }
			set { _mapProj = value; }
		}

		/// <summary>
		/// Clears the same five layers the constructor may bind; unbound ones are skipped inside
		/// ClearLayer.
		/// </summary>
		public void ClearLayers() {
			ClearLayer(_featureLineLayer);
			ClearLayer(_featurePolyLayer);
			ClearLayer(_terrainPointLayer);
			ClearLayer(_terrainPolyLayer);
			ClearLayer(_featurePointLayer);
		}

		// Add an exterior point (not part of mesh)
		public void AddTerrainPoint(double x, double y, string info) {
			if (_terrainPointLayer == null)
				return;
            // Only X and Y are set here; no Z value or spatial reference is assigned to the point.
            IPoint point = new PointClass();
			point.X = x;
			point.Y = y;
			InsertFeature(_terrainPointLayer.FeatureClass, point as IGeometry, info);
		}

		// Add an exterior point (not part of mesh) with info
		public void AddFeaturePoint(double x, double y, string info) {
			if (_featurePointLayer == null)
				return;
            IPoint point = new PointClass();
			point.X = x;
			point.Y = y;
			InsertFeature(_featurePointLayer.FeatureClass, point as IGeometry, info);
		}


		// Add a single mesh face that is defined by surrounding vertices
		// (all vertices used, no holes)
		public void AddFeature(Shape shape, string info) {
			if (_featurePolyLayer == null)
				return;
			
			// The cast gives the null literal a type, so the compiler can pick the MakePolygon
			// overload that takes an index list.
			var face = PolygonTriangleGenerator.MakePolygon(
				shape.GetOuterVertices(), (List<int>)null, _mapProj);

			InsertFeature(_featurePolyLayer.FeatureClass, face, info);
		}

		// Add a single mesh face that is defined by surrounding vertices
		// (all vertices used, no holes)
		public void AddFeature(Triangle tri, string info) {
			// The three corners are copied into a new list so that indices 0, 1 and 2 of the face
			// below refer to a, b and c. The null layer check happens in the overload this
			// delegates to.
			var vertices = new List<Vertex>();
			vertices.Add(new Vertex(tri.a));
			vertices.Add(new Vertex(tri.b));
			vertices.Add(new Vertex(tri.c));

			var face = new ModelFace(0, 1, 2);

			AddFeature(vertices, face, info);
		}

		// Add several mesh faces that are defined by referring to a shared list of vertices
		public void AddFeature(List<Vertex> points,
			List<Polygon> faces, string info) {

			if (_featurePolyLayer == null)
				return;

			var geoList = new List<IGeometry>();
			// Each Polygon's Points index into the shared vertex list. All resulting shapes go in
			// one insert pass and get the same info text.
			foreach (Polygon poly in faces) {
				geoList.Add(PolygonTriangleGenerator.MakePolygon(points, poly.Points, _mapProj));
			}
			InsertFeatures(_featurePolyLayer.FeatureClass, geoList, info);
		}

		// Add one mesh face that is defined by referring to a shared list of vertices
		public void AddFeature(List<Vertex> points,
			Polygon face, string info) {
			List<Polygon> faces = new List<Polygon>();
			faces.Add(face);
			AddFeature(points, faces, info);
		}

		// Add several mesh faces that are defined by referring to a shared list of vertices
		public void AddFeature(List<Vertex> points,
			List<ModelFace> faces, string info) {

			if (_featurePolyLayer == null)
				return;

			var geoList = new List<IGeometry>();
			// Same batching as the Polygon overload, but each face's indices come from a
			// ModelFace.
			foreach (ModelFace face in faces) {
				geoList.Add(PolygonTriangleGenerator.MakePolygon(points, face, _mapProj));
			}
			InsertFeatures(_featurePolyLayer.FeatureClass, geoList, info);
		}

		// Add one mesh face that is defined by referring to a shared list of vertices
		public void AddFeature(List<Vertex> points,
			ModelFace face, string info) {
			List<ModelFace> faces = new List<ModelFace>();
			faces.Add(face);
			AddFeature(points, faces, info);
		}

		public void AddFeatureLine(double x1, double y1,
			double x2, double y2, string info) {

			if (_featureLineLayer == null)
				return;

			// Builds a two-vertex polyline. For example, (0,0) and (10,5) give a single segment
			// between those points.
			IPointCollection4 lineForLayer = new PolylineClass();
            IPoint pt = new PointClass();
			pt.PutCoords(x1, y1);
			lineForLayer.AddPoints(1, ref pt);
			pt = new PointClass();
			pt.PutCoords(x2, y2);
			lineForLayer.AddPoints(1, ref pt);
			InsertFeature(_featureLineLayer.FeatureClass, lineForLayer as IGeometry, info);
		}

		// Insert a Vector3 as a line shape
		public void AddFeatureLine(Vector3 from, Vector3 to,
			string info) {
			// Only x and y are passed on, so any z of the Vector3 values is dropped.
			AddFeatureLine(from.x, from.y, to.x, to.y, info);
		}

		// Insert a Vertex as a line shape
		public void AddFeatureLine(Vertex from, Vertex to,
			string info) {
			AddFeatureLine(from.pt, to.pt, info);
		}

		public void AddTerrainTriangle(TerrainTriangle tri) {
			if (_terrainPolyLayer == null)
				return;

			// Uses the three node positions directly with face indices 0, 1 and 2, and writes an
			// empty info string.
			var points = new List<Vector3>();
			points.Add(tri.NodeA.Point);
			points.Add(tri.NodeB.Point);
			points.Add(tri.NodeC.Point);
			var face = new ModelFace(0, 1, 2);

			var geom = PolygonTriangleGenerator.MakePolygon(points, face, _mapProj);
			InsertFeature(_terrainPolyLayer.FeatureClass, geom as IGeometry, "");
		}

		void InsertFeatures(IFeatureClass featureClass, List<IGeometry> shapes,
			string info) {

			// Insert(true) requests a buffered insert cursor. FindField returns -1 when the class
			// has no Info field, and shapes are then stored without that attribute.
			IFeatureCursor cursor = featureClass.Insert(true);
            IFeatureBuffer featureBuffer;
			int nInfo = cursor.FindField("Info");

			foreach (IGeometry shape in shapes) {
				featureBuffer = featureClass.CreateFeatureBuffer();
				featureBuffer.Shape = shape;
				if (nInfo >= 0){
					featureBuffer.set_Value(nInfo, info);
				}
				cursor.InsertFeature(featureBuffer);
			}

			// The cursor is a COM object, so it is released explicitly after all buffers are
			// inserted rather than left to garbage collection.
			ArcUtil
				.ReleaseComObject(cursor);
			cursor = null;
		}

		void InsertFeature(IFeatureClass featureClass, IGeometry shape,
			string info) {

			// Wraps the single shape in a one-element list so single and batch inserts share one
			// path.
			InsertFeatures(featureClass, new List<IGeometry>(new IGeometry[] { shape }), info);
		}
		
		void ClearLayer(IFeatureLayer layer) {
			if (layer == null)
				return;
			// An update cursor with a null filter visits every feature. Each NextFeature moves to
			// a row and DeleteFeature removes that row, until NextFeature returns null.
			IFeatureCursor cursor = layer.FeatureClass.Update(null, false);
			while (cursor.NextFeature() != null) {
				cursor.DeleteFeature();
			}
			ArcUtil.ReleaseComObject(cursor);
			cursor = null;
		}

	}
}
