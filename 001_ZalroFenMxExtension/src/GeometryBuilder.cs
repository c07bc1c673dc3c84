/*
 * Turns features into lists of Geometry meshes, each with points, faces or wall polygons and a
 * material: a polygon becomes tops and walls, a polyline becomes a strip buffered to a width, and
 * a point becomes a single vertex. Build dispatches on the feature's shape type. Every path clips
 * a copy of the shape to ClipEnvelope, projects it from LayerProjection to MapProjection, and
 * optionally drapes it on Terrain by inserting terrain edge crossings before heights are read.
 * Texture coordinates come from the feature envelope, the line buffer or the outline perimeter.
 * Terrain, the projection and the clip envelope are instance state shared by all steps, so set
 * them before calling Build.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using System.Drawing;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Creates Geometry objects from shapes.
    /// </summary>
    internal class GeometryBuilder
    {
        /// <summary>
        /// Surface that supplies heights and triangle edges; when null, every SetZCoords call gives
        /// a height of 0 and no terrain crossings are found.
        /// </summary>
        private Terrain _terrain;
        /// <summary>
        /// Shared projection from layer to map coordinates; LayerProjection and MapProjection write
        /// its From and To sides, and every built shape and envelope goes through it.
        /// </summary>
        private Projection _proj;
        /// <summary>
        /// Optional extent; when set, ClipShape cuts each copied feature shape to it before any
        /// building.
        /// </summary>
        private IEnvelope _clipEnvelope;

        /// <summary>
        /// Starts with no terrain and no clip, and with both coordinate systems of the projection
        /// unset until the two projection properties are assigned.
        /// </summary>
        public GeometryBuilder()
        {
            _terrain = null;
            _clipEnvelope = null;
            _proj = new Projection(null, null);
        }

        public Terrain Terrain
        {
            get { return _terrain; }
            set { _terrain = value; }
        }

        /// <summary>
        /// Target side of the shared projection; reads and writes _proj.To directly.
        /// </summary>
        public IProjectedCoordinateSystem MapProjection
        {
            get { return _proj.To; }
            set { _proj.To = value; }
        }

        /// <summary>
        /// Source side of the shared projection; reads and writes _proj.From directly.
        /// </summary>
        public IProjectedCoordinateSystem LayerProjection
        {
            get { return _proj.From; }
            set { _proj.From = value; }
        }

        /// <summary>
        /// Null disables clipping; the envelope is passed unchanged to ITopologicalOperator.Clip.
        /// </summary>
        public IEnvelope ClipEnvelope
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _clipEnvelope; }
            [System.Diagnostics.DebuggerStepThrough]
            set { _clipEnvelope = value; }
        }

        /// <summary>
        /// Picks a builder by the feature's geometry type; only polygon, polyline and point shapes
        /// produce output, and any other type, multipoint included, gives an empty list. With
        /// useCentroidOfPoly a polygon is sent to BuildPoint, which reduces it to its centroid.
        /// </summary>
        public List<Geometry> Build(IFeature feature, ExportSettings settings, bool useCentroidOfPoly)
        {
            List<Geometry> geoms;

            switch (feature.Shape.GeometryType)
            {
                case esriGeometryType.esriGeometryPolygon:
                    if (useCentroidOfPoly)
                    {
                        geoms = BuildPoint(feature, settings, useCentroidOfPoly);
                    } else
                    {
                        geoms = BuildPolygon(feature, settings);
                    }
                    break;
                case esriGeometryType.esriGeometryPolyline:
                    geoms = BuildLine(feature, settings);
                    break;
                case esriGeometryType.esriGeometryPoint:
                    geoms = BuildPoint(feature, settings, useCentroidOfPoly);
                    break;
                default:
                    geoms = new List<Geometry>();
                    break;
            }

            return geoms;
        }

        /// <summary>
        /// Thin entry point that sends the whole polygon through BuildPolygonFromGeometry.
        /// </summary>
        public List<Geometry> BuildPolygon(IFeature feature, ExportSettings settings)
        {
            List<Geometry> geoms = BuildPolygonFromGeometry(feature, settings);

            return geoms;
        }

        /// <summary>
        /// Buffers each path of the clipped polyline into a strip of the top width and builds top
        /// and/or sides from it; with only sides enabled, walls rise straight from the unbuffered
        /// path instead.
        /// </summary>
        public List<Geometry> BuildLine(IFeature feature, ExportSettings settings)
        {
            Geometry output;
            // Strip width comes from the top settings even when only sides are exported, though
            // the sides-only branch never uses it.
            double width = settings.Top.GetWidth(feature);
            List<Geometry> geoms = new List<Geometry>();

            // ShapeCopy returns a separate geometry, so the in-place clip leaves the feature's
            // stored shape alone.
            IGeometry shapeCopy = feature.ShapeCopy;
            ClipShape(shapeCopy);

            IGeometryCollection g = (IGeometryCollection)shapeCopy;

            geoms = new List<Geometry>();

            // A polyline is a collection of paths; each path is handled on its own and its results
            // appended.
            for (int i = 0; i < g.GeometryCount; i++)
            {
                IGeometry lineGeom = g.get_Geometry(i);

                // sides only: build the sides from the original line
                if (settings.Sides.Export && !(settings.Top.Export))
                {

                    // The path is not a polygon, so BuildSidesFromGeometry treats it as an open
                    // run and builds no closing wall between its ends.
                    output = this.BuildSidesFromGeometry(feature, (IPointCollection)lineGeom, settings, false, true);

                    geoms.Add(output);
                    continue;
                }

                Shape shape = new Shape();
                // Points come back in reverse order, already projected and with z of 0; the buffer
                // is built from that order.
                List<Vertex> points = GetPoints((IPointCollection)lineGeom, false);
                // Passing true makes BufferLine add one four-corner sub shape per segment, which
                // later lets ConformToSurfaceInPlace and the line texture interpolation work
                // segment by segment.
                shape = BufferLine(points, width, settings.Top, true);

                geoms.AddRange(BuildPolygonFromShape(feature, shape, settings));
            }

            return geoms;
        }

        /// <summary>
        /// Produces one single-vertex Geometry per point: several for a multipoint, one for a
        /// point, or one for the centroid of a polygon when requested.
        /// </summary>
        public List<Geometry> BuildPoint(IFeature feature, ExportSettings settings, bool useCentroidOfPoly)
        {
            IPoint pt;
            Geometry geom;
            List<Geometry> geoms;
            // The model offset is added to each point's raw coordinates before projection.
            ExportOffset settsModOffset = settings.ModelOffset;

            geoms = new List<Geometry>();
            IGeometry shapeCopy = feature.ShapeCopy;
            // Clipping a point geometry happens only when it supports ITopologicalOperator; other
            // types pass through unchanged.
            ClipShape(shapeCopy);


            if (shapeCopy.GeometryType == esriGeometryType.esriGeometryMultipoint)
            {
                IPointCollection shapeCopyIP = (IPointCollection)shapeCopy;

                for (int i = 0; i < shapeCopyIP.PointCount; i++)
                {
                    pt = shapeCopyIP.get_Point(i);
                    geom = new Geometry();
                    // The z offset is added here but SetZCoords below replaces z with the terrain
                    // height, or 0 without terrain, so only the X and Y offsets survive.
                    geom.Points.Add(new Vertex(pt.X + settsModOffset.X, pt.Y + settsModOffset.Y, pt.Z + settsModOffset.Z));
                    // Project is called for its effect on the vertex's vector; its return value is
                    // not used.
                    _proj.Project(geom.Points[0].pt);
                    SetZCoords(geom.Points);
                    geoms.Add(geom);
                }
                return geoms;
            } else
            {
                IPoint ipnt;
                ipnt = null;

                // When requested, a polygon is reduced to its centroid. Otherwise the clipped copy
                // is used as a point.
                if (useCentroidOfPoly)
                {
                    // The centroid is read from the feature's original shape, not the clipped
                    // copy, so it can lie outside ClipEnvelope.
                    if (feature.Shape.GeometryType == esriGeometryType.esriGeometryPolygon)
                    {
                        IArea polyarea = (IArea)feature.Shape;
                        ipnt = polyarea.Centroid;
                    }
                }

                if (ipnt != null)
                {
                    pt = ipnt;
                }
                else
                {
                    // Reached for point features, and for a non-polygon when a centroid was asked
                    // for; the clipped copy is then treated as a single point.
                    pt = (IPoint)shapeCopy;
                }
                geom = new Geometry();
                geom.Points.Add(new Vertex(pt.X + settsModOffset.X, pt.Y + settsModOffset.Y, pt.Z + settsModOffset.Z));
                _proj.Project(geom.Points[0].pt);
                SetZCoords(geom.Points);
                geoms.Add(geom);

                return geoms;
            }

        }

        /// <summary>
        /// Each ring of the clipped polygon, exterior or interior, becomes its own closed Shape and
        /// is built independently, so a hole is exported as its own top and walls.
        /// </summary>
        private List<Geometry> BuildPolygonFromGeometry(IFeature feature, ExportSettings settings)
        {
            Shape shape;

            IPolygon polygon = (IPolygon)feature.ShapeCopy;
            ClipShape(polygon);

            List<Geometry> output = new List<Geometry>();
            IGeometryCollection subGeoms = (IGeometryCollection)polygon;

            for (int i = 0; i < subGeoms.GeometryCount; i++)
            {
                // True marks the ring as closed, so BuildSidesFromShape later adds the wall that
                // joins the last and first vertices.
                shape = new Shape((IPointCollection)subGeoms.get_Geometry(i), true);
                // Projection happens on the Shape before any terrain work, so terrain edges and
                // shape edges are compared in map coordinates.
                shape.Project(_proj);

                output.AddRange(BuildPolygonFromShape(feature, shape, settings));
            }

            return output;
        }

        /// <summary>
        /// Builds the top and/or sides of a shape, conforming it to the surface first if required.
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="shape"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private List<Geometry> BuildPolygonFromShape(IFeature feature, Shape shape, ExportSettings settings)
        {
            Geometry geom;
            List<Geometry> geoms = new List<Geometry>();



            // Draping is done once on the shared shape when either the sides or the top conforms,
            // so both parts see the same inserted crossing vertices.
            if ((settings.Sides.Export && settings.Sides.Surface == ExportSurfaceType.Conform)
                || (settings.Top.Export && settings.Top.Surface == ExportSurfaceType.Conform))
            {
                // ConformToSurfaceInPlace recurses into sub shapes when any exist, so a polygon
                // must be split into simple sub shapes first; line buffers already carry sub
                // shapes from BufferLine.
                if (feature.Shape.GeometryType == esriGeometryType.esriGeometryPolygon)
                {
                    // need to run this first
                    shape.BuildSimpleSubShapes();
                }

                // Interior terrain points and edges are only added when a top is exported; walls
                // only use the outer ring, so crossings on the outline are enough for them.
                ConformToSurfaceInPlace(shape, settings.Top.Export);
            }

            if (settings.Top.Export)
            {
                geom = BuildTopFromShape(feature, shape, settings);

                geoms.Add(geom);
            }

            if (settings.Sides.Export)
            {
                // isConformed is true because the shape was already draped above, so
                // BuildSidesFromShape only re-reads heights instead of inserting crossings a
                // second time.
                geom = BuildSidesFromShape(feature, shape, settings, true, true);
                geoms.Add(geom);
            }

            return geoms;
        }

        /// <summary>
        /// Builds flat or conformal top of shape.
        /// Handles generating texture coords, if necessary.
        /// Points in the resulting geometry are same as shape.Vertices.
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="shape"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private Geometry BuildTopFromShape(IFeature feature, Shape shape, ExportSettings settings)
        {
            double terrainOffset;
            Geometry geom = new Geometry();


            // Conform mode triangulates the draped shape, including its inserted terrain vertices
            // and inner edges, and keeps the heights the terrain gives at each vertex.
            if (settings.Top.Surface == ExportSurfaceType.Conform)
            {
                PolygonTriangleGenerator triangles = new PolygonTriangleGenerator();
                triangles.Terrain = _terrain;
                triangles.SurfaceProjection = _proj;

                triangles.Triangulate(shape, true, out List<ModelFace> faces);

                // Line buffers already carry texture coordinates on their corners, so those are
                // spread to the inserted vertices; a polygon without them gets coordinates from
                // its envelope when the top material is a texture.
                if (!shape.Vertices[0].tx.Empty)
                {
                    InterpolateTopTexCoords(shape, feature, settings.Top);
                }
                else if (feature.Shape.GeometryType == esriGeometryType.esriGeometryPolygon && settings.Top.Material.MaterialType == ExportMaterialType.Texture)
                {
                    // Texture space is fitted to the feature's full envelope, so a clipped piece
                    // keeps the same mapping it would have unclipped.
                    TextureExtent texExtent = GetTextureExtent(feature.Shape.Envelope, settings.Top);
                    InterpolatePolygonTopTexCoords(shape.Vertices, texExtent);
                }

                // Heights are read after triangulation so every vertex in the list, including any
                // added during triangulation, gets a terrain height.
                SetZCoords(shape.Vertices);
                geom.Points = shape.Vertices;
                geom.Faces = faces;

                // The previewer is optional; when an instance exists, each built top is also sent
                // to it keyed by the feature's object id.
                if (ExportPreviewer.Instance != null)
                {
                    ExportPreviewer.Instance.AddFeature(geom.Points, geom.Faces, feature.OID.ToString());
                }
            }
            else if (settings.Top.Surface == ExportSurfaceType.Flat)
            {
                // Flat mode drapes the vertices and then lowers them all to the lowest draped
                // height. Example: draped heights 12, 15 and 13 give a flat top at 12 before the
                // height offset.
                SetZCoords(shape.Vertices);
                terrainOffset = this.GetSmallestZCoord(shape.Vertices);
                SetZCoords(shape.Vertices, terrainOffset);

                PolygonTriangleGenerator triangles = new PolygonTriangleGenerator();
                triangles.Terrain = _terrain;
                triangles.SurfaceProjection = _proj;
                // False asks the triangulator for a plain fill of the flat outline rather than a
                // terrain-following one.
                triangles.Triangulate(shape, false, out List<ModelFace> faces);

                if (feature.Shape.GeometryType == esriGeometryType.esriGeometryPolygon
                    && settings.Top.Material.MaterialType == ExportMaterialType.Texture)
                {
                    TextureExtent texExtent = GetTextureExtent(feature.Shape.Envelope, settings.Top);
                    InterpolatePolygonTopTexCoords(shape.Vertices, texExtent);
                 }

            // Heights are set again to the lowest draped value after triangulation and texturing,
            // so every vertex in the list sits in one plane.
            SetZCoords(shape.Vertices, terrainOffset);
                geom.Points = shape.Vertices;
                geom.Faces = faces;

                if (ExportPreviewer.Instance != null)
                {
                    ExportPreviewer.Instance.AddFeature(geom.Points, geom.Faces, feature.OID.ToString());
                }
            }

            // The configured top height is added to every vertex after the surface mode is
            // applied. Example: a flat top at 12 with a height of 3 ends at 15.
            double zOffset = settings.Top.GetHeight(feature);
            geom.OffsetPoints(0, 0, zOffset);
            geom.Material = settings.Top.Material;

            return geom;
        }

        /// <summary>
        /// Builds the sides of a line or polygon geometry.
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="points"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private Geometry BuildSidesFromGeometry(IFeature feature, IPointCollection points, ExportSettings settings, bool closeLoop, bool bothSides)
        {
            // With no point collection given, the feature's whole clipped shape is used instead.
            if (points == null)
            {
                points = (IPointCollection)feature.ShapeCopy;
                ClipShape((IGeometry)points);
            }

            // Only a polygon is treated as a closed loop; a path or polyline gives an open outline
            // whose ends are not joined.
            bool closed = ((IGeometry)points).GeometryType == esriGeometryType.esriGeometryPolygon;
            Shape shape = new Shape(points, closed);
            shape.Project(_proj);
            // False tells BuildSidesFromShape the outline has not been draped yet, so it inserts
            // terrain crossings itself when the sides conform.
            return BuildSidesFromShape(feature, shape, settings, bothSides, false);
        }

        /// <summary>
        /// Builds a wall strip from base vertices on the ground up to a top copy raised by the
        /// sides height, with optional wall texture coordinates, and returns it as quads over a
        /// point list of base ring followed by top ring.
        /// </summary>
        private Geometry BuildSidesFromShape(IFeature feature, Shape shape, ExportSettings settings, bool bothSides, bool isConformed)
        {
            int pointsCount;
            double terrainOffset;
            Geometry geom = new Geometry();
            ExportMaterial sidesMat;
            ExportTextureSettings sidesTexSettings;

            // The base works on a clone with interior vertices and edges dropped, since walls only
            // follow the outer ring.
            Shape baseShape = shape.Clone();
            baseShape.InnerVertexIndices.Clear();
            baseShape.InnerEdges.Clear();

            sidesMat = settings.Sides.Material;
            sidesTexSettings = sidesMat.TextureSettings;

            //Texture coords for the base shape
            double index;
            double tVert = 0;
            double heightPct = 0;
            Vertex lastVertex = null;

            if (sidesMat.MaterialType == ExportMaterialType.Texture)
            {
                // Texture X runs along the perimeter. Tile adds each edge length divided by the
                // texture width; Stretch gives vertex k the value k. Example: tile width 2 with
                // edges of 4 and 6 gives 0, 2 and 5.
                foreach (Vertex vert in baseShape.GetOuterVertices())
                {
                    if (sidesTexSettings.XScaleMode == ExportTextureMode.Tile && lastVertex != null)
                    {
                        Vector3 vec;
                        vec = vert.pt.Subtract(lastVertex.pt);
                        index = vec.Length / sidesTexSettings.Width;
                        tVert += index;
                    }
                    vert.tx.Set(tVert, 0);
                    lastVertex = vert;
                    if (sidesTexSettings.XScaleMode == ExportTextureMode.Stretch)
                    {
                        tVert += 1;
                    }
                }
            }

            //build the base edge
            if ((settings.Sides.Surface == ExportSurfaceType.Conform)
                || (settings.Sides.Surface == ExportSurfaceType.JoinToTop && settings.Top.Surface == ExportSurfaceType.Conform))
            {
                // A shape not yet draped gets terrain crossings inserted through ConformToSurface;
                // an already conformed one only has its heights refreshed.
                if (!isConformed)
                {
                    baseShape = ConformToSurface(baseShape, false); 
                }
                else
                {
                    SetZCoords(baseShape.Vertices);
                }
            }
            else
            {
                // Without conforming, the base is draped, then flattened to its lowest height so
                // the wall stands on level ground.
                SetZCoords(baseShape.Vertices);
                terrainOffset = GetSmallestZCoord(baseShape.Vertices);
                SetZCoords(baseShape.Vertices, terrainOffset);
            }

            // JoinToTop builds the wall up to where the top is, using the top settings for height
            // and surface mode; otherwise the sides' own settings decide.
            ExportTopSettings topSettings = (settings.Sides.Surface == ExportSurfaceType.JoinToTop) ? settings.Top : settings.Sides;

            // GetTop keeps the vertex order of the base, so index i of the top ring lies above
            // index i of the base ring, which BuildWall relies on.
            Shape topShape = GetTop(baseShape, feature, topSettings);

            //TY coords of the top shape depend on the height it is built at
            if (sidesMat.MaterialType == ExportMaterialType.Texture)
            {
                // Texture Y is 0 at the base and heightPct at the top. Stretch spans the texture
                // once; Tile repeats it per texture height. Example: a 12-unit wall with a 4-unit
                // texture gives 3.
                if (sidesTexSettings.YScaleMode == ExportTextureMode.Stretch)
                {
                    heightPct = 1;
                }
                else if (sidesTexSettings.YScaleMode == ExportTextureMode.Tile)
                {
                    heightPct = settings.Sides.GetHeight(feature) / sidesTexSettings.Height;
                }

                foreach (Vertex vert in topShape.Vertices)
                {
                    vert.tx.y = heightPct;
                    // Marked non-empty explicitly so later interpolation treats these vertices as
                    // having texture coordinates.
                    vert.tx.Empty = false;
                }

                // In stretch mode, vertices added by draping lie between the numbered corners, so
                // their X coordinates are filled in along the ring of both the base and the top.
                if (sidesTexSettings.XScaleMode == ExportTextureMode.Stretch)
                {
                    InterpolateTexCoords(baseShape.Vertices);
                    InterpolateTexCoords(topShape.Vertices);
                }
            }

            geom.Points.AddRange(baseShape.GetOuterVertices());
            geom.Points.AddRange(topShape.GetOuterVertices());
            // The base and top rings hold the same number of outer vertices, so the top ring
            // starts at pointsCount and ends at pointsCount * 2 - 1 in the combined point list.
            pointsCount = baseShape.OuterVertexIndices.Count;
            // bothSides becomes BuildWall's clockwise flag, adding back faces, while the
            // counter-clockwise faces are always built.
            geom.Polygons.AddRange(BuildWall(0, pointsCount - 1, pointsCount, pointsCount * 2 - 1, shape.OuterLoopClosed, bothSides, true));
            geom.Material = settings.Sides.Material;

            return geom;
        }

        /// <summary>
        /// Makes flat copies of the points at their lowest height. Example: z of 5, 2 and 9 give
        /// three points at z 2.
        /// </summary>
        private List<Vertex> GetBase(List<Vertex> points)
        {
            List<Vertex> output = new List<Vertex>();
            double terrainOffset = GetSmallestZCoord(points);

            foreach (Vertex vtx in points)
            {
                output.Add(new Vertex(vtx.pt.x, vtx.pt.y, terrainOffset));
            }

            return output;
        }

        /// <summary>
        /// Gets the top shape above the base shape.
        /// Z values are assigned according to the surface type of the settings.
        /// </summary>
        /// <param name="baseShape"></param>
        /// <param name="feature"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private Shape GetTop(Shape baseShape, IFeature feature, ExportTopSettings settings)
        {
            double terrainOffset;
            double height = 0;
            double uniformZElevation = 0;
            Vertex uniformZVtx = null;

            // Height is taken from the given settings, which are the top settings when the sides
            // join to the top.
            height = settings.GetHeight(feature);

            Shape clonedBaseShape = baseShape.Clone();

            // Flat mode puts every top vertex at the base's lowest z plus the height. Conform mode
            // raises each vertex by the height from its own z, so the top follows the ground.
            if (settings.Surface == ExportSurfaceType.Flat)
            {
                terrainOffset = GetSmallestZCoord(baseShape.Vertices);
                uniformZElevation = terrainOffset + height;
            }

            // The clone keeps the base's index lists and edges; only its vertex list is rebuilt,
            // one new vertex per base vertex at the same position.
            clonedBaseShape.Vertices.Clear();

            foreach (Vertex vtx in baseShape.Vertices)
            {
                if (settings.Surface == ExportSurfaceType.Flat)
                {
                    uniformZVtx = new Vertex(vtx.pt.x, vtx.pt.y, uniformZElevation);
                    uniformZVtx.tx = vtx.tx.Clone();
                }
                else if (settings.Surface == ExportSurfaceType.Conform)
                {
                    uniformZVtx = new Vertex(vtx.pt.x, vtx.pt.y, vtx.pt.z + height);
                    uniformZVtx.tx = vtx.tx.Clone();

                }

                clonedBaseShape.Vertices.Add(uniformZVtx);
            }
            return clonedBaseShape;
        }

        /// <summary>
        /// Takes a bottom index run and a top index run of equal length and emits one quad per pair
        /// of neighbouring columns, plus a quad joining the ends when closeLoop is set. Example:
        /// bottom 0 to 3, top 4 to 7 gives quads over columns 0-1, 1-2 and 2-3, and closing quad 3,
        /// 0, 4, 7.
        /// </summary>
        private List<Polygon> BuildWall(int bottomStart, int bottomEnd, int topStart, int topEnd, bool closeLoop, bool clockwise, bool counterClockwise)
        {
            Polygon p;
            int top, bot;
            List<Polygon> output = new List<Polygon>();

            top = topStart;
            bot = bottomStart;

            // Loop stops one short of topEnd because each quad uses the current column and the
            // next.
            while (top < topEnd)
            {

                if (counterClockwise)
                {
                    p = new Polygon(VertexOrder.CounterClockwise, Axis.X);
                    p.KnownConvex = true;
                    p.Points.Add(bot);
                    p.Points.Add(bot + 1);
                    p.Points.Add(top + 1);
                    p.Points.Add(top);

                    output.Add(p);
                }

                // The clockwise quad repeats the same corners in reverse order, giving a second
                // face that points the other way.
                if (clockwise)
                {
                    p = new Polygon(VertexOrder.Clockwise, Axis.X);
                    p.KnownConvex = true;
                    p.Points.Add(bot + 1);
                    p.Points.Add(bot);
                    p.Points.Add(top);
                    p.Points.Add(top + 1);

                    output.Add(p);
                }

                top++;
                bot++;
            }

            //close the loop
            if (closeLoop)
            {
                // The closing quad joins the last column back to the first and is wound like the
                // loop quads.
                if (counterClockwise)
                {
                    p = new Polygon(VertexOrder.CounterClockwise, Axis.X);
                    p.KnownConvex = true;
                    p.Points.Add(bottomEnd);
                    p.Points.Add(bottomStart);
                    p.Points.Add(topStart);
                    p.Points.Add(topEnd);

                    output.Add(p);
                }

                if (clockwise)
                {
                    p = new Polygon(VertexOrder.Clockwise, Axis.X);
                    p.KnownConvex = true;
                    p.Points.Add(bottomStart);
                    p.Points.Add(bottomEnd);
                    p.Points.Add(topEnd);
                    p.Points.Add(topStart);

                    output.Add(p);
                }
            }

            return output;
        }

        /// <summary>
        /// Returns new points which are the original points, but with the new ones on the terrain crossings.
        /// optionally connects final point and first point on the shape as a loop.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="closeLoop"></param>
        private List<Vertex> ConformLineToSurface(List<Vertex> points, bool closeLoop)
        {
            int i;
            Vertex v1, v2;
            List<Vertex> crossings;
            List<Vertex> newPoints = new List<Vertex>();

            // Each segment contributes its start vertex and then the terrain crossings found along
            // it, in order from start to end.
            for (i = 0; i < points.Count - 1; i++)
            {
                v1 = points[i];
                v2 = points[i + 1];
                crossings = GetTerrainCrossings(v1, v2);

                newPoints.Add(v1);
                newPoints.AddRange(crossings);
            }

            //add final vertex
            newPoints.Add(points[points.Count - 1]);

            // Closing adds the crossings of the segment from the last vertex back to the first,
            // but not a repeat of the first vertex.
            if (closeLoop)
            {
                v1 = points[points.Count - 1];
                v2 = points[0];
                crossings = GetTerrainCrossings(v1, v2);

                newPoints.AddRange(crossings);
            }

            // All vertices, original and inserted, take the terrain height at their position.
            SetZCoords(newPoints);

            return newPoints;
        }

        /// <summary>
        /// Returns a copy of the shape with the terrain edges inserted where they cross it.
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        private Shape ConformToSurface(Shape shape, bool asPolygon)
        {
            // The new shape has new lists, but the Edge, Vertex and sub shape objects are the same
            // instances as in the input; edges and sub shapes are re-pointed to the new shape, and
            // sub shapes share its vertex list.
            Shape terrainShape = new Shape();

            terrainShape.OuterEdges.AddRange(shape.OuterEdges);
            foreach (Edge ed in terrainShape.OuterEdges)
                ed.ParentShape = terrainShape;

            terrainShape.OuterVertexIndices.AddRange(shape.OuterVertexIndices);
            terrainShape.Vertices.AddRange(shape.Vertices);
            terrainShape.SubShapes.AddRange(shape.SubShapes);

            foreach (Shape subShape in terrainShape.SubShapes)
            {
                subShape.Parent = terrainShape;
                subShape.Vertices = terrainShape.Vertices;
            }

            List<Vector3> terrainPoints;
            List<Edge> terrainEdges;

            // Terrain edges inside the shape's extent, renumbered to local indices into
            // terrainPoints with z of 0.
            GetTerrainEdges(shape, out terrainPoints, out terrainEdges);

            IEnvelope shapeEnv = shape.Extent;
            // A point one unit below and left of the extent is always outside the shape, so a ray
            // from a terrain point to it can test containment by counting crossings.
            Vector3 far = new Vector3(shapeEnv.XMin - 1, shapeEnv.YMin - 1, 0);
            EdgeCrossingList crossings;
            Dictionary<int, int> terrainPointMap = new Dictionary<int, int>();
            int a, b;
            int index;
            int outsideIndex, insideIndex;
            Vector3 aPt, bPt;
            bool outside = false, keepB = false;
            foreach (Edge terrainEdge in terrainEdges)
            {
                a = terrainEdge.AIndex;
                aPt = terrainPoints[a];
                b = terrainEdge.BIndex;
                bPt = terrainPoints[b];

                if (asPolygon)
                {
                    // By the even-odd rule, an odd count means the terrain point lies inside the
                    // outline, so outside here is true for a point inside the shape. Without
                    // asPolygon it stays false.
                    crossings = terrainShape.GetOuterEdgeCrossings(aPt, far);
                    outside = (crossings.CrossingCount % 2 == 1);
                }

                crossings = terrainShape.GetOuterEdgeCrossings(aPt, bPt);
                // No crossings means the terrain edge lies entirely on one side of the outline; it
                // is added as an inner edge only when its start point lies inside.
                if (crossings.Count == 0)
                {
                    if (asPolygon)
                    {
                        if (outside)
                        {
                            a = AddTerrainPointToShape(terrainShape, a, aPt, terrainPointMap);
                            b = AddTerrainPointToShape(terrainShape, b, bPt, terrainPointMap);
                            terrainShape.AddInnerEdge(a, b);
                        }
                    }
                }
                else
                {
                    //keepB will be opposite of outside if odd # of crossings, else equal outside
                    if (crossings.CrossingCount % 2 == 0)
                    {
                        keepB = outside;
                    }
                    else
                    {
                        keepB = !outside;
                    }

                    // Endpoints on the inner side are added to the shape once each, shared with
                    // other terrain edges through terrainPointMap.
                    if (outside)
                    {
                        a = AddTerrainPointToShape(terrainShape, a, aPt, terrainPointMap);
                    }

                    if (keepB)
                    {
                        b = AddTerrainPointToShape(terrainShape, b, bPt, terrainPointMap);
                    }

                    outsideIndex = 0;
                    insideIndex = 0;
                    bool joinNext = false;
                    foreach (EdgeCrossing crossing in crossings)
                    {
                        Edge edge;
                        edge = crossing.Edge;

                        // A crossing that lands exactly on an existing outline vertex reuses that
                        // vertex; otherwise a new outer vertex is appended and the crossed edge is
                        // split at it.
                        if (crossing.Location.pt.Equals(edge.A.pt))
                        {
                            index = edge.AIndex;
                        }
                        else if (crossing.Location.pt.Equals(edge.B.pt))
                        {
                            index = edge.BIndex;
                        }
                        else
                        {
                            index = terrainShape.Vertices.Count;
                            terrainShape.Vertices.Add(crossing.Location);
                            terrainShape.OuterVertexIndices.Add(index);
                            terrainShape.SplitOuterEdge(crossing.Edge, index);
                        }

                        // The first crossing connects back to the inside start point, or to the
                        // inside end point when it is the only crossing; otherwise it starts a
                        // span to be closed by the next crossing.
                        if (outsideIndex == 0)
                        {
                            if (outside)
                            {
                                terrainShape.AddInnerEdge(a, index);
                                joinNext = false;
                            }
                            else if (keepB && crossings.Count == 1)
                            {
                                terrainShape.AddInnerEdge(b, index);
                            }
                            else
                            {
                                joinNext = true;
                            }
                        }
                        else if (outsideIndex == crossings.Count - 1)
                        {
                            // The last crossing connects to the inside end point when there is
                            // one, or closes a pending span from the previous crossing.
                            if (keepB)
                            {
                                terrainShape.AddInnerEdge(index, b);
                            }
                            else if (joinNext)
                            {
                                terrainShape.AddInnerEdge(insideIndex, index);
                            }
                        }
                        else
                        {
                            // Middle crossings alternate between closing a span from the previous
                            // crossing and opening a new one, tracing the parts of the terrain
                            // edge that run inside the outline.
                            if (joinNext)
                            {
                                terrainShape.AddInnerEdge(insideIndex, index);
                                joinNext = false;
                            }
                            else
                            {
                                joinNext = true;
                            }
                        }

                        // insideIndex holds the previous crossing's vertex index and outsideIndex
                        // counts crossings processed so far.
                        insideIndex = index;
                        outsideIndex++;
                    }
                }
            }

            // Heights are read once at the end, after every crossing and terrain point has been
            // added.
            SetZCoords(terrainShape.Vertices);

            return terrainShape;
        }

        /// <summary>
        /// Changes the shape itself: inserts vertices where terrain edges cross its outline and,
        /// with asPolygon, adds terrain points and edges that lie inside it, then sets all heights
        /// from the terrain. Terrain points lying within GeomUtil.Epsilon of the outline are
        /// snapped onto it instead of being treated as inside or outside.
        /// </summary>
        private void ConformToSurfaceInPlace(Shape shape, bool asPolygon)
        {
            Edge testEdge;
            Edge insertedEdge;
            Edge aSnapEdge, bSnapEdge;
            bool aSnapped;

            List<Vector3> terrainPoints;
            List<Edge> terrainEdges;

            // A shape with sub shapes is handled only through its sub shapes; the parent's own
            // lists are not changed here.
            if (shape.SubShapes.Count > 0)
            {
                foreach (Shape subshape in shape.SubShapes)
                {
                    ConformToSurfaceInPlace(subshape, asPolygon);
                }
                return;
            }

            // Only terrain edges inside this sub shape's extent are tested, which keeps each
            // segment's work local.
            GetTerrainEdges(shape, out terrainPoints, out terrainEdges);

            IEnvelope shapeEnv = shape.Extent;
            Vector3 far = new Vector3(shapeEnv.XMin - 1, shapeEnv.YMin - 1, 0);
            EdgeCrossingList crossings;
            Dictionary<int, int> terrainPointMap = new Dictionary<int, int>();
            int TPIndA, TPIndB;
            int shapeInd;
            int outsideIndex, insideIndex;
            Vector3 aTerrainPt, bTerrainPt;
            Vector3 intersect;
            bool outside = false, keepB = false;

            // The outline before any insertions is saved so InterpolateLineTopTexCoords can later
            // find the original four corners.
            shape.StoreOriginalOuterVertices();
            foreach (Edge terrainEdge in terrainEdges)
            {
                TPIndA = terrainEdge.AIndex;
                aTerrainPt = terrainPoints[TPIndA];
                TPIndB = terrainEdge.BIndex;
                bTerrainPt = terrainPoints[TPIndB];
                aSnapEdge = null;
                bSnapEdge = null;
                aSnapped = false;

                // snap terrain points that lie on an outer edge of the shape
                testEdge = shape.GetClosestOuterEdge(aTerrainPt, null, out intersect);
                // An endpoint within GeomUtil.Epsilon of its nearest outer edge counts as lying on
                // the outline; that edge is remembered so the point can be inserted there rather
                // than added inside.
                if (intersect != null && intersect.Distance(aTerrainPt) <= GeomUtil.Epsilon)
                {
                    aSnapEdge = testEdge;
                    aSnapped = true;
                }

                testEdge = shape.GetClosestOuterEdge(bTerrainPt, null, out intersect);
                if (intersect != null && intersect.Distance(bTerrainPt) <= GeomUtil.Epsilon)
                {
                    bSnapEdge = testEdge;
                }

                // A snapped start point counts as on the outline, not inside, so no inner point is
                // made for it.
                if (asPolygon)
                {
                    if (aSnapEdge != null)
                    {
                        outside = false;
                    }
                    else
                    { 
                        crossings = shape.GetOuterEdgeCrossings(aTerrainPt, far);
                        outside = (crossings.CrossingCount % 2 == 1);
                    }
                }
                crossings = shape.GetOuterEdgeCrossings(aTerrainPt, bTerrainPt);

                // An edge that starts on the outline and never crosses it adds nothing.
                if (aSnapped && crossings.Count == 0)
                {
                    continue;
                }

                // Fully inside or fully outside edges with neither end snapped; only those with an
                // inside start are added, marked as terrain edges.
                if (crossings.Count == 0 && aSnapEdge == null && bSnapEdge == null)
                {
                    if (asPolygon)
                    {
                        if (outside)
                        {
                            TPIndA = AddTerrainPointToShape(shape, TPIndA, aTerrainPt, terrainPointMap);
                            TPIndB = AddTerrainPointToShape(shape, TPIndB, bTerrainPt, terrainPointMap);
                            insertedEdge = shape.AddInnerEdge(TPIndA, TPIndB);
                            insertedEdge.TerrainEdge = true;
                        }
                    }
                }
                else
                {
                    // keepB tells whether the end point is an inside point to join to. A snapped
                    // end is on the outline and never kept; otherwise an even crossing count keeps
                    // b on a's side and an odd count puts it on the other, with a snapped start
                    // counting as coming from inside.
                    if (bSnapEdge != null)
                    {
                        keepB = false;
                    }
                    else if (crossings.CrossingCount % 2 == 0)
                    {
                        keepB = outside || aSnapped;
                    }
                    else
                    {
                        keepB = !outside && !aSnapped;
                    }

                    if (asPolygon)
                    {
                        if (outside)
                        {
                            TPIndA = AddTerrainPointToShape(shape, TPIndA, aTerrainPt, terrainPointMap);
                        }

                        if (keepB)
                        {
                            TPIndB = AddTerrainPointToShape(shape, TPIndB, bTerrainPt, terrainPointMap);
                        }
                    }

                    // Snapped endpoints are added as crossings at parameter 0 and 1 so the loop
                    // below inserts them into the outline like true crossings.
                    if (aSnapEdge != null)
                    {
                        crossings.Insert(0, new EdgeCrossing(new Vertex(aTerrainPt), aSnapEdge, 0));
                    }

                    if (bSnapEdge != null)
                    { 
                        crossings.Add(new EdgeCrossing(new Vertex(bTerrainPt), bSnapEdge, 1));
                    }

                    //insert vertices for new crossings
                    outsideIndex = 0;
                    insideIndex = 0;
                    bool joinNext = false;
                    foreach (EdgeCrossing crossing in crossings)
                    {
                        Edge edge;

                        edge = crossing.Edge;

                        // Crossing points equal to an outline vertex reuse it; others become new
                        // outer vertices with the crossed edge split at them.
                        if (crossing.Location.pt.Equals(edge.A.pt))
                        {
                            shapeInd = edge.AIndex;
                        }
                        else if (crossing.Location.pt.Equals(edge.B.pt))
                        {
                            shapeInd = edge.BIndex;
                        }
                        else
                        {
                            shapeInd = shape.Vertices.Count;
                            shape.Vertices.Add(crossing.Location);
                            shape.OuterVertexIndices.Add(shapeInd);
                            shape.SplitOuterEdge(crossing.Edge, shapeInd);
                        }

                        // Inner edges are only added for polygons; line sides just need the new
                        // outline vertices.
                        if (asPolygon)
                        {
                            // First crossing: join to the inside start, or to the inside end when
                            // it is the sole crossing, else open a span for the next crossing to
                            // close.
                            if (outsideIndex == 0)
                            {
                                if (outside)
                                {
                                    shape.AddInnerEdge(TPIndA, shapeInd);
                                    joinNext = false;
                                }
                                else if (keepB && crossings.Count == 1)
                                {
                                    shape.AddInnerEdge(TPIndB, shapeInd);
                                }
                                else
                                {
                                    joinNext = true;
                                }
                            }
                            else if (outsideIndex == crossings.Count - 1)
                            {
                                // Last crossing: join to the inside end point when kept, otherwise
                                // close any span left open by the previous crossing.
                                if (keepB)
                                {
                                    shape.AddInnerEdge(shapeInd, TPIndB);
                                }
                                else if (joinNext)
                                {
                                    shape.AddInnerEdge(insideIndex, shapeInd);
                                }
                            }
                            else
                            {
                                // Middle crossings pair up: one opens a span, the next closes it
                                // with an inner edge between them.
                                if (joinNext)
                                {
                                    shape.AddInnerEdge(insideIndex, shapeInd);
                                    joinNext = false;
                                }
                                else
                                {
                                    joinNext = true;
                                }
                            }
                        }

                        insideIndex = shapeInd;
                        outsideIndex++;
                    }
                }
            }

            // Heights are read last so every original, inserted and snapped vertex takes the
            // terrain height at its position.
            SetZCoords(shape.Vertices);
        }

        /// <summary>
        /// Maps a terrain point index to a shape vertex index, appending the point as a new inner
        /// vertex the first time it is seen. Example: terrain index 4 added at shape index 20
        /// returns 20 on every later call with the same map.
        /// </summary>
        private int AddTerrainPointToShape(Shape shape, int terrainIndex, Vector3 pt, Dictionary<int, int> terrainPointMap)
        {
            int shapeInd;
            if (terrainPointMap.ContainsKey(terrainIndex))
            {
                shapeInd = terrainPointMap[terrainIndex];
            }
            else
            {
                shapeInd = shape.Vertices.Count;
                terrainPointMap[terrainIndex] = shapeInd;
                shape.Vertices.Add(new Vertex(pt));
                shape.InnerVertexIndices.Add(shapeInd);
            }
            return shapeInd;
        }

        /// <summary>
        /// Returns the points where a segment crosses terrain edges, ordered from v1 to v2 by the
        /// parameter the intersection test returns, each with z of 0. Without terrain the list is
        /// empty.
        /// </summary>
        private List<Vertex> GetTerrainCrossings(Vertex v1, Vertex v2)
        {
            double d;
            Vector3 point3d;
            Vector3 v1Pt, v2Pt;
            Vector3 a = new Vector3();
            Vector3 b = new Vector3();
            Vector3 c = new Vector3();
            Dictionary<double, Vector3> nodes = new Dictionary<double, Vector3>();
            List<TerrainEdge> edges;
            List<Vertex> spatialNodes = new List<Vertex>();

            v1Pt = v1.pt.Clone();
            v2Pt = v2.pt.Clone();

            // Only terrain edges inside the segment's bounding box are fetched and tested.
            BoundingBox segExtent = new BoundingBox(v1Pt, v2Pt);

            if (_terrain != null)
            {
                edges = _terrain.GetEdges(segExtent);
                foreach (TerrainEdge te in edges)
                {
                    // Terrain edge endpoints are flattened to z of 0 so the test is purely
                    // two-dimensional.
                    a.Set(te.FromNode.x, te.FromNode.y, 0);
                    b.Set(te.ToNode.x, te.ToNode.y, 0);

                    d = GeomUtil.SegSegIntersection2D(v1Pt, v2Pt, a, b, c);

                    // Only non-negative results are kept, and c is cloned because the same vector
                    // is reused for every test.
                    if (d >= 0)
                    {
                        nodes.Add(d, c.Clone());
                    }
                }
            }
            //sort by distance
            List<double> nodeDistances = new List<double>(nodes.Keys);
            // Sorting the parameters puts the crossings in order along the segment, so inserting
            // them keeps the line's vertex order.
            nodeDistances.Sort();

            foreach (double nd in nodeDistances)
            {
                point3d = nodes[nd];
                spatialNodes.Add(new Vertex(point3d.x, point3d.y, 0));
            }

            return spatialNodes;
        }

        /// <summary>
        /// Gets an array of points. If "discardDuplicateEndpoints" is true, and the first and last
        /// points are the same, just one point is included.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="discardDuplicateEndpoints"></param>
        /// <returns></returns>
        private List<Vertex> GetPoints(IPointCollection points, bool discardDuplicateEndpoints)
        {
            int i;
            IPoint point;
            Vector3 vec;
            List<Vertex> pointList = new List<Vertex>();

            // Walks the collection from last point to first, so the list is in reverse order; each
            // point is projected with z of 0.
            for (i = points.PointCount - 1; i >= 0; i--)
            {
                point =  points.get_Point(i);
                vec = new Vector3(point.X, point.Y, 0);
                _proj.Project(vec);
                pointList.Add(new Vertex(vec));
            }

            if (discardDuplicateEndpoints)
            {
                // When both ends are equal, the last entry is dropped; the list must not be empty,
                // since the first entry is read directly.
                if (pointList[0].Equals(pointList[pointList.Count - 1]))
                {
                    pointList.RemoveAt(pointList.Count - 1);
                }
            }

            return pointList;
        }

        /// <summary>
        /// Builds a polygon shape from a polyline by creating a new polygon that consists of two
        /// sides of the polyline, each half the width from it.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="width"></param>
        /// <param name="settings"></param>
        /// <param name="createSubShapes">Whether to create a sub shape for each segment.</param>
        /// <returns></returns>
        private Shape BufferLine(List<Vertex> points, double width, ExportTopSettings settings, bool createSubShapes)
        {
            Shape shape, subshape;
            int n;
            double halfWidth;
            Vector3 pt1, pt2, norm;
            Vector3 avgNorm = null;
            Vector3 lastPt = null;
            double innerLength;
            int iPt;
            List<Vertex> pointList = new List<Vertex>();
            List<Vertex> innerPoints = new List<Vertex>();
            List<Vertex> outerPoints = new List<Vertex>();
            Vertex vert;
            Vector3 pt;
            double lastInnerTY;
            double outerTX;
            double innerTX;
            ExportTextureSettings texSettings = null;
            bool hasTextureInfo = false;

            pt1 = null;
            pt2 = null;
            // Each side of the strip lies halfWidth from the line, so the whole strip is width
            // wide.
            halfWidth = width / 2;

            lastInnerTY = 0;
            innerTX = 0;
            outerTX = 0;

            ExportMaterial material = settings.Material;
            // For a texture material, X across the strip runs from 0 on the inner side to outerTX
            // on the outer side, while Y runs along the length.
            if (material.MaterialType == ExportMaterialType.Texture)
            {
                texSettings = material.TextureSettings;
                hasTextureInfo = true;
                innerTX = 0;
                lastInnerTY = 0;

                if (texSettings.XScaleMode == ExportTextureMode.Stretch)
                {
                    outerTX = 1;
                }
                else if (texSettings.XScaleMode == ExportTextureMode.Tile)
                {
                    // Tile repeats the texture across the width. Example: width 6 with a texture
                    // width 2 gives outerTX 3.
                    outerTX = width / texSettings.Width;
                }
            }

            // One pass per segment places the inner and outer vertices at that segment's start
            // point; the end of the last segment is added after the loop. With fewer than two
            // points nothing is placed and the shape is empty.
            for (n = 0; n < points.Count - 1; n++)
            {
                pt1 = points[n].pt;
                pt2 = points[n + 1].pt;
                norm = pt2.Subtract(pt1).Normalize();

                // The segment direction rotated a quarter turn, giving the perpendicular on which
                // outer points are placed.
                var inOutPtsNorm = new Vector3(norm.y, -norm.x, 0);
                var outerPt = pt2.Add(inOutPtsNorm.Multiply(halfWidth));


                // From the second segment on, the vertex at the shared corner uses the average of
                // the previous and current perpendiculars, forming a mitred joint.
                if (avgNorm != null)
                {
                    Vector3 avgPtNorm = inOutPtsNorm.Add(avgNorm).Multiply(0.5); //average of the last and this norm
                    // innerLength is what the intersection test returns for a ray from pt2 along
                    // the averaged perpendicular against the offset edge through outerPt; the
                    // opposite direction is tried next and halfWidth is used when neither is
                    // positive.
                    innerLength = GeomUtil.RayRayIntersection2D(pt2, avgPtNorm, outerPt, norm.Multiply(-1), null);
                    if (innerLength <= 0)
                    {
                        innerLength = GeomUtil.RayRayIntersection2D(pt2, avgPtNorm, outerPt, norm, null);
                    }
                    if (innerLength <= 0)
                    {
                        innerLength = halfWidth;
                    }

                    // The unaveraged perpendicular is kept for the next joint, while the averaged
                    // one places this joint's vertices.
                    avgNorm = inOutPtsNorm;
                    inOutPtsNorm = avgPtNorm;
                }
                else
                {
                    innerLength = halfWidth;
                    avgNorm = inOutPtsNorm;
                }

                if (hasTextureInfo)
                {
                    // Tile mode advances Y by the previous segment's length over the texture
                    // height. Example: segments of 10 and 20 with height 5 give Y of 0, 2 and 6
                    // along the line.
                    if (texSettings.YScaleMode == ExportTextureMode.Tile && lastPt != null)
                    {
                        var vecTex = pt1.Subtract(lastPt);
                        lastInnerTY += vecTex.Length / texSettings.Height;
                    }
                }

                pt = pt1.Add(inOutPtsNorm.Multiply(innerLength));
                vert = new Vertex(pt);
                vert.tx.Set(outerTX, lastInnerTY);
                outerPoints.Add(vert);

                // Inner points are inserted at the front, so the inner side is stored in reverse;
                // together with the outer side in forward order this forms one continuous loop.
                pt = pt1.Subtract(inOutPtsNorm.Multiply(innerLength));
                vert = new Vertex(pt);
                vert.tx.Set(innerTX, lastInnerTY); 
                innerPoints.Insert(0, vert );

                // Stretch mode gives each successive vertex pair the next whole Y value, so three
                // points give Y of 0, 1 and 2.
                if (hasTextureInfo && texSettings.YScaleMode == ExportTextureMode.Stretch)
                {
                    lastInnerTY += 1;
                }

                lastPt = pt1;
            }

            //add final points
            if (avgNorm != null)
            {
                // The end vertices use the last segment's own perpendicular at the full half
                // width, with no mitre.
                if (hasTextureInfo && texSettings.YScaleMode == ExportTextureMode.Tile)
                {
                    var vecTex = pt2.Subtract(pt1);
                    lastInnerTY += vecTex.Length / texSettings.Height;
                }

                pt = pt2.Add(avgNorm.Multiply(halfWidth));   
                vert = new Vertex(pt);
                vert.tx.Set(outerTX, lastInnerTY);
                outerPoints.Add(vert);

                pt = pt2.Subtract(avgNorm.Multiply(halfWidth));
                vert = new Vertex(pt);
                vert.tx.Set(innerTX, lastInnerTY);
                innerPoints.Insert(0, vert);
            }

            // Outline order is the reversed inner side then the outer side; with m line points
            // this gives 2m vertices.
            pointList.AddRange(innerPoints);
            pointList.AddRange(outerPoints);

            shape = new Shape();
            shape.AddOuterVertices(pointList);
            shape.CloseOuterLoop();

            if (createSubShapes)
            {
                // Each sub shape is one segment's quad, taken from two neighbouring entries at the
                // start of the list and the two matching entries counted from its end. Example: m
                // = 3 gives quads 0,1,4,5 and 1,2,3,4.
                for (iPt = 0; iPt < outerPoints.Count - 1; iPt++)
                {
                    subshape = shape.CreateSubShape();
                    subshape.AddOuterVertex(iPt);
                    subshape.AddOuterVertex(iPt + 1);
                    subshape.AddOuterVertex(pointList.Count - iPt - 2);
                    subshape.AddOuterVertex(pointList.Count - iPt - 1);
                    subshape.CloseOuterLoop();
                }
            }

            return shape;
        }

        /// <summary>
        /// Copies each vertex with Vertex.Clone into a new list in the same order.
        /// </summary>
        private List<Vertex> Clone(List<Vertex> points)
        {
            List<Vertex> ret = new List<Vertex>();
            foreach (Vertex v in points)
            {
                ret.Add(v.Clone());
            }
            return ret;
        }

        /// <summary>
        /// Collects terrain edges in the shape's extent and renumbers their nodes into a compact
        /// local list, each node stored once with z of 0. Example: edges 7 to 9 and 9 to 4 give
        /// points for 7, 9 and 4 at 0, 1, 2 and edges 0 to 1 and 1 to 2. Without terrain both lists
        /// are empty.
        /// </summary>
        private void GetTerrainEdges(Shape shape, out List<Vector3> points, out List<Edge> edges)
        {
            points = new List<Vector3>();
            edges = new List<Edge>();
            int from, to, newInd;
            Dictionary<int, int> pointMap = new Dictionary<int, int>();

            if (_terrain != null)
            {
                BoundingBox shapeExtent = new BoundingBox(shape.Extent);
                List<TerrainEdge> terrainEdges = _terrain.GetEdges(shapeExtent);
                Vector3 pt;
                TerrainNode node;

                foreach (TerrainEdge terrainEdge in terrainEdges)
                {
                    node = terrainEdge.FromNode;
                    from = node.Index;
                    // pointMap turns a terrain node index into its position in points, so shared
                    // nodes are not duplicated.
                    if (pointMap.ContainsKey(from))
                    {
                        from = pointMap[from];
                    }
                    else
                    {
                        newInd = points.Count;
                        pointMap[from] = newInd;
                        from = newInd;

                        pt = new Vector3(node.x, node.y, 0);
                        points.Add(pt);
                    }

                    node = terrainEdge.ToNode;
                    to = node.Index;
                    if (pointMap.ContainsKey(to))
                    {
                        to = pointMap[to];
                    }
                    else
                    {
                        newInd = points.Count;
                        pointMap[to] = newInd;
                        to = newInd;

                        pt = new Vector3(node.x, node.y, 0);
                        points.Add(pt);
                    }

                    edges.Add(new Edge(from, to, null));
                }
            }
        }

        /// <summary>
        /// Linear scan for edges having the given index at either end.
        /// </summary>
        private List<Edge> GetConnectedEdges(int pointIndex, List<Edge> edges)
        {
            List<Edge> ret = new List<Edge>();

            foreach (Edge e in edges)
            {
                if (e.AIndex == pointIndex || e.BIndex == pointIndex)
                {
                    ret.Add(e);
                }
            }

            return ret;
        }

        /// <summary>
        /// An empty list returns double.MinValue, the starting value.
        /// </summary>
        private double GetLargestZCoord(List<Vertex> points)
        {
            double coord = double.MinValue;

            foreach (Vertex vtx in points)
            {
                if (vtx.pt.z > coord)
                {
                    coord = vtx.pt.z;
                }
            }

            return coord;
        }

        /// <summary>
        /// An empty list returns double.MaxValue, the starting value, which then becomes the flat
        /// height in callers.
        /// </summary>
        private double GetSmallestZCoord(List<Vertex> points)
        {
            double coord = double.MaxValue;

            foreach (Vertex vtx in points)
            {
                if (vtx.pt.z < coord)
                {
                    coord = vtx.pt.z;
                }
            }

            return coord;
        }

        /// <summary>
        /// Drapes vertices in place: each z becomes the terrain height at its x and y, or 0 when no
        /// terrain is set.
        /// </summary>
        private void SetZCoords(List<Vertex> points)
        {
            double x, y;

            foreach (Vertex vtx in points)
            {
                if (_terrain == null)
                {
                    vtx.pt.z = 0;
                }
                else
                {
                    x = vtx.pt.x;
                    y = vtx.pt.y;
                    vtx.pt.z = _terrain.GetZ(x, y);
                }
            }
        }

        /// <summary>
        /// Puts every vertex at the same height in place.
        /// </summary>
        private void SetZCoords(List<Vertex> points, double z)
        {
            foreach (Vertex vtx in points)
            {
                vtx.pt.z = z;
            }
        }

        /// <summary>
        /// Copies texture coordinates from each template vertex onto every vertex close to it in
        /// XY; when several templates match, the one later in the list wins.
        /// </summary>
        private void SetTexCoords(List<Vertex> points, List<Vertex> templatePoints)
        {
            foreach (Vertex temp in templatePoints)
            {
                foreach (Vertex vert in points)
                {
                    if (vert.pt.CloseXY(temp.pt))
                    {
                        vert.tx = temp.tx.Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Maps positions in a rectangle to texture coordinates by linear interpolation, storing
        /// the texture coordinate found at each extreme x and y.
        /// </summary>
        private class TextureExtent
        {
            public bool Empty = true;
            public double XMin;
            public double XMax;
            public double YMin;
            public double YMax;
            public double TXMin;
            public double TXMax;
            public double TYMin;
            public double TYMax;

            /// <summary>
            /// Widens the box to include the point; the first point sets all four limits, and each
            /// new extreme records that point's texture coordinate for that limit.
            /// </summary>
            public void Merge(Vector3 pt, Vector2 tx)
            {
                if (Empty || pt.x < XMin)
                {
                    XMin = pt.x;
                    TXMin = tx.x;
                }
                if (Empty || pt.x > XMax)
                {
                    XMax = pt.x;
                    TXMax = tx.x;
                }
                if (Empty || pt.y < YMin)
                {
                    YMin = pt.y;
                    TYMin = tx.y;
                }
                if (Empty || pt.y > YMax)
                {
                    YMax = pt.y;
                    TYMax = tx.y;
                }
                Empty = false;
            }

            /// <summary>
            /// Linear map in each axis. Example: XMin 0, XMax 10, TXMin 0, TXMax 2 gives x 5 a
            /// texture x of 1. A zero range divides by zero in double arithmetic and gives
            /// non-finite results, not an exception.
            /// </summary>
            public Vector2 GetTexCoords(double x, double y)
            {
                double xRange = XMax - XMin;
                double yRange = YMax - YMin;
                double tx = TXMin + ((x - XMin) / xRange) * (TXMax - TXMin);
                double ty = TYMin + ((y - YMin) / yRange) * (TYMax - TYMin);

                return new Vector2(tx, ty);
            }
        }

        /// <summary>
        /// Overwrites every vertex's texture coordinate from its XY position alone, so heights
        /// never affect it.
        /// </summary>
        private void InterpolatePolygonTopTexCoords(List<Vertex> points, TextureExtent extent)
        {
            foreach (Vertex vert in points)
            {
                vert.tx = extent.GetTexCoords(vert.pt.x, vert.pt.y);
            }
        }

        /// <summary>
        /// Fills texture coordinates along a ring by distance. It starts at the first vertex with a
        /// texture coordinate and, wrapping past the end of the list, repeatedly finds the next
        /// vertex whose texture x is non-zero; vertices between get start + pct * (end - start),
        /// where pct is straight-line distance from the start divided by start-to-end distance.
        /// Example: start x 0 at (0,0), end x 1 at (10,0), a vertex at (4,0) gets 0.4.
        /// </summary>
        private void InterpolateTexCoords(List<Vertex> points)
        {
            if (points.Count > 0)
            {
                int vPt, eVPt, i;
                int v1 = -1;
                int v2 = -1;

                // v1 is the first vertex with a texture coordinate and v2 the one just before it
                // around the ring, so the walk covers the whole loop once.
                for (i = 0; i < points.Count && v1 < 0; i++)
                {
                    if (!points[i].tx.Empty)
                    {
                        v1 = i;
                        if (i == 0)
                        {
                            v2 = points.Count - 1;
                        }
                        else
                        {
                            v2 = v1 - 1;
                        }
                    }
                }

                if (v1 >= 0)
                {
                    Vertex v1Vtx, eVtx, p2Vtx;
                    double pct, p1x, p1y, dx, dy;

                    bool vPtStartBeforeEvPt = v2 > v1;
                    bool eVPtSearchAfterVPt_Cycle = vPtStartBeforeEvPt;

                    for (vPt = v1; vPt < v2 || !vPtStartBeforeEvPt; vPt = eVPt)
                    {
                        v1Vtx = points[vPt];
                        p1x = v1Vtx.tx.x;
                        p1y = v1Vtx.tx.y;

                        vPt++;
                        double dist;
                        eVtx = null;
                        eVPt = vPt;

                        // find the next vertex with a non-zero x texture coord
                        while ((eVPt < v2 || !eVPtSearchAfterVPt_Cycle) && eVtx == null)
                        {
                            // Reaching the end of the list wraps the search to index 0 and records
                            // that the cycle has passed the end.
                            if (eVPt == points.Count)
                            {
                                eVPt = 0;
                                eVPtSearchAfterVPt_Cycle = true;
                            }

                            p2Vtx = points[eVPt];

                            if (p2Vtx.tx.x != 0)
                            {
                                eVtx = p2Vtx;
                            }
                            eVPt++;
                        }
                        // No marked vertex ahead means the stretch ends back at the vertex after
                        // v2, which is the starting vertex, closing the ring.
                        if (eVtx == null)
                        {
                            eVPt = v2;
                            if (eVPt >= points.Count - 1)
                            {
                                eVtx = points[0];
                            }
                            else
                            {
                                eVtx = points[eVPt + 1];
                            }
                        }


                        dx = eVtx.tx.x - p1x;
                        dy = eVtx.tx.y - p1y;
                        dist = v1Vtx.pt.Subtract(eVtx.pt).Length;

                        for (i = vPt; i < eVPt || !vPtStartBeforeEvPt; i++)
                        {
                            if (i == points.Count)
                            {
                                vPtStartBeforeEvPt = true;
                                i = 0;
                            }

                            p2Vtx = points[i];
                            // Ratio of straight-line distances, not distance along the ring.
                            pct = (p2Vtx.pt.Subtract(v1Vtx.pt).Length) / dist;
                            p2Vtx.tx.Set(p1x + pct * dx, p1y + pct * dy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polygons spread the texture coordinates already present on their vertices over the whole
        /// shape by position; lines use the four corners of each buffer segment.
        /// </summary>
        private void InterpolateTopTexCoords(Shape shape, IFeature feature, ExportTopSettings settings)
        {
            IGeometry geom = feature.Shape;

            if (geom.GeometryType == esriGeometryType.esriGeometryPolygon)
            {
                TextureExtent texExtent = GetTextureExtent(shape.Vertices);
                InterpolatePolygonTopTexCoords(shape.Vertices, texExtent);
            }
            else if (geom.GeometryType == esriGeometryType.esriGeometryPolyline || geom.GeometryType == esriGeometryType.esriGeometryLine)
            {
                InterpolateLineTopTexCoords(shape, feature, settings);
             }
        }

        /// <summary>
        /// For each leaf segment quad that kept exactly four original corners, treats texture x and
        /// texture y as heights over the corners and reads them off planes at each inner vertex.
        /// Only inner vertices change; outline vertices keep theirs.
        /// </summary>
        private void InterpolateLineTopTexCoords(Shape shape, IFeature feature, ExportTopSettings settings)
        {
            Vertex a, b, c, d, v;
            Vector3 p1, p2, p3, p4, t1, t2, t3, t4, pt;
            Triangle tri;
            double Ptx, Pty, Tx, Ty;

            // Segments are handled one sub shape at a time, so each uses its own four corners.
            if (shape.SubShapes.Count > 0)
            {
                foreach (Shape subShape in shape.SubShapes)
                {
                    InterpolateLineTopTexCoords(subShape, feature, settings);
                }
            }
            else if (shape.OriginalOuterVertexIndices.Count == 4)
            {
                // Corners are taken from the outline saved before draping, since inserted
                // crossings change the current outline.
                a = shape.Vertices[shape.OriginalOuterVertexIndices[0]];
                b = shape.Vertices[shape.OriginalOuterVertexIndices[1]];
                c = shape.Vertices[shape.OriginalOuterVertexIndices[2]];
                d = shape.Vertices[shape.OriginalOuterVertexIndices[3]];

                // Position plus texture x as z, so InterpolatePlane returns the interpolated
                // texture x; the t vectors do the same for texture y.
                p1 = new Vector3(a.pt.x, a.pt.y, a.tx.x);
                p2 = new Vector3(b.pt.x, b.pt.y, b.tx.x);
                p3 = new Vector3(c.pt.x, c.pt.y, c.tx.x);
                p4 = new Vector3(d.pt.x, d.pt.y, d.tx.x);

                t1 = new Vector3(a.pt.x, a.pt.y, a.tx.y);
                t2 = new Vector3(b.pt.x, b.pt.y, b.tx.y);
                t3 = new Vector3(c.pt.x, c.pt.y, c.tx.y);
                t4 = new Vector3(d.pt.x, d.pt.y, d.tx.y);

                tri = new Triangle(a.pt, b.pt, c.pt);
                new Triangle(c.pt, d.pt, a.pt);
                foreach (int vIndex in shape.InnerVertexIndices)
                {
                    v = shape.Vertices[vIndex];
                    Ptx = v.pt.x;
                    Pty = v.pt.y;
                    // Vertices inside triangle a, b, c use that plane; all others use the plane
                    // through c, d, a. Example: a (0,0) and b (10,0) with x 0, c (10,2) with x 1
                    // give a vertex at (8,1) a texture x of 0.5.
                    if (tri.ContainsXY(v.pt))
                    {
                        Tx = GeomUtil.InterpolatePlane(p1, p2, p3, Ptx, Pty);
                        Ty = GeomUtil.InterpolatePlane(t1, t2, t3, Ptx, Pty);
                    }
                    else
                    {
                        Tx = GeomUtil.InterpolatePlane(p3, p4, p1, Ptx, Pty);
                        Ty = GeomUtil.InterpolatePlane(t3, t4, t1, Ptx, Pty);
                    }
                    v.tx.Set(Tx, Ty);
                } 
            }
        }

        /// <summary>
        /// Only vertices that already have texture coordinates widen the extent.
        /// </summary>
        private TextureExtent GetTextureExtent(List<Vertex> points)
        {
            TextureExtent extent = new TextureExtent();

            foreach (Vertex vert in points)
            {
                if (!vert.tx.Empty)
                {
                    extent.Merge(vert.pt, vert.tx);
                }
            }

            return extent;
        }

        /// <summary>
        /// Builds the mapping from the feature envelope so texture 0 sits at its lower-left corner.
        /// </summary>
        private TextureExtent GetTextureExtent(IEnvelope env, ExportTopSettings settings)
        {
            TextureExtent extent = new TextureExtent();
            ExportTextureSettings texSettings = settings.Material.TextureSettings;

            // The envelope is projected first so it matches the projected shape vertices it will
            // be applied to.
            env = _proj.Project(env);

            extent.Empty = false;
            extent.XMin = env.XMin;
            extent.XMax = env.XMax;
            extent.YMin = env.YMin;
            extent.YMax = env.YMax;
            extent.TXMin = 0;
            extent.TYMin = 0;

            if (texSettings.XScaleMode == ExportTextureMode.Stretch)
            {
                extent.TXMax = 1;
            }
            else
            {
                // Tile repeats the texture per texture width. Example: an envelope 50 wide with
                // texture width 10 gives TXMax 5.
                extent.TXMax = env.Width / texSettings.Width;
            }

            if (texSettings.YScaleMode == ExportTextureMode.Stretch)
            {
                extent.TYMax = 1;
            }
            else
            {
                extent.TYMax = env.Height / texSettings.Height;
            }

            return extent;
        }

        /// <summary>
        /// Returns a list of terrain points whose bool values represent whether or not the point is inside the
        /// shape or not. Only points inside the terrain footprint and the shape footprint are returned.
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="terrain"></param>
        /// <returns></returns>
        private static Dictionary<Vector3, bool> CheckTerrainPoints(Shape shape, Terrain terrain)
        {
            int r, x;
            double y;
            Vector3 min, max;
            List<TerrainNode> nodes;
            MultiRange intervals;
            EdgeCrossingList crossings;
            EdgeCrossing startCross, endCross;
            BoundingBox terrainExtent;
            Window window;
            Dictionary<Vector3, bool> ret = new Dictionary<Vector3, bool>();

            // The terrain extent and grid window inside the shape's extent bound which rows and
            // nodes are tested.
            terrainExtent = terrain.GetExtent(new BoundingBox(shape.Extent));
            window = terrain.GetGridExtent(new BoundingBox(shape.Extent));

            // One scanline per terrain grid row, using the row's Y.
            for (r = window.YMin; r <= window.YMax; r++)
            {
                y = terrain.GetRowY(r);
                // The scanline runs one unit past the terrain extent on both sides so it starts
                // and ends outside the shape.
                min = new Vector3(terrainExtent.Min.x - 1, y, 0);
                max = new Vector3(terrainExtent.Max.x + 1, y, 0);

                intervals = new MultiRange();

                crossings = shape.GetOuterEdgeCrossings(min, max);
                // Crossings are paired in order, so each pair bounds an interval inside the shape
                // by the even-odd rule; an odd last crossing is ignored.
                for (x = 0; x < crossings.Count - 1; x += 2)
                {
                    startCross = crossings[x];
                    endCross = crossings[x + 1];
                    intervals.AddRange(startCross.Location, endCross.Location);
                }

                nodes = terrain.GetNodes(r, window.XMin, window.XMax);
                foreach (TerrainNode node in nodes)
                {
                    // Each node in the row is marked inside when its x falls in any interval; a
                    // node met again overwrites its earlier entry.
                    ret[node.Point] = intervals.ContainsX(node.x);
                }
            }

            return ret;
        }

        /// <summary>
        /// Clips in place; callers pass copies so the feature's stored shape is not changed.
        /// Nothing happens without an envelope or for geometry that is not an ITopologicalOperator.
        /// </summary>
        private void ClipShape(IGeometry shape)
        {
            if (_clipEnvelope != null && shape is ITopologicalOperator)
            {
                ITopologicalOperator op = (ITopologicalOperator)shape;
                op.Clip(_clipEnvelope);
            }
        }

        /// <summary>
        /// Edge test that accepts an edge whose two ends share the same texture x and whose value
        /// is one of those given at construction.
        /// </summary>
        private class TXEdgeFilter : EdgeFilter
        {
            private List<double> _AcceptTX;

            public TXEdgeFilter(params double[] txValues)
            {
                _AcceptTX = new List<double>();
                _AcceptTX.AddRange(txValues);
            }

            /// <summary>
            /// Example: constructed with 0 and 1, an edge with both ends at x 1 passes, while one
            /// going from 0 to 1 does not.
            /// </summary>
            public bool Accept(Edge e)
            {
                double txA = e.A.tx.x;
                double txB = e.B.tx.x;

                return txA == txB && _AcceptTX.Contains(txA);
            }

        }
    }
}
