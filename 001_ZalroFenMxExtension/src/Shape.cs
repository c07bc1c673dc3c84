/*
 * Holds a planar polygon as a vertex list plus outer-boundary edges and optional inner edges and
 * vertices, all referring to that list by index. It answers geometric queries on the outer loop: a
 * lazily cached bounding envelope, segment crossings, point containment and the closest edge.
 * SplitOuterEdge inserts a vertex into an edge, interpolates its texture coordinates and repeats
 * the split up the Parent chain. BuildSimpleSubShapes clips ears off the outer loop, turning each
 * into a triangle sub-shape that shares the parent's Vertices list, so indices stay valid across
 * parent and sub-shapes. EdgeCrossingList and EdgeCrossing carry crossing results sorted by
 * distance.
 */
using System;
using System.Collections.Generic;
using ZalroFen.MxExtension;
using ESRI.ArcGIS.Geometry;

namespace ZalroFen.MxExtension
{
    public class Shape
    {
        /// <summary>
        /// Cached bounding envelope; null means it is recomputed on the next Extent read, and the
        /// methods that add vertices reset it.
        /// </summary>
        private IEnvelope _Extent;

        /// <summary>
        /// Shared with every sub-shape made by CreateSubShape, so the edge and index lists of the
        /// parent and its sub-shapes all point into this one list.
        /// </summary>
        public List<Vertex> Vertices;

        public EdgeList OuterEdges;
        public List<Edge> InnerEdges;

        public List<int> OuterVertexIndices;
        public List<int> InnerVertexIndices;
        /// <summary>
        /// Filled only by StoreOriginalOuterVertices; Clone does not carry it over.
        /// </summary>
        public List<int> OriginalOuterVertexIndices;

        /// <summary>
        /// Chooses which axes the turn and on-segment tests in CreateEar and SegmentHasPoints use;
        /// Z by default.
        /// </summary>
        public Axis Normal;

        /// <summary>
        /// When set, CreateEar accepts any non-collinear corner as an ear without the overlap
        /// tests.
        /// </summary>
        public bool KnownConvex;

        public List<Shape> SubShapes;
        public Shape Parent;

        public Shape()
        {
            Normal = Axis.Z;

            Vertices = new List<Vertex>();

            OuterEdges = new EdgeList();
            InnerEdges = new List<Edge>();

            InnerVertexIndices = new List<int>();
            OuterVertexIndices = new List<int>();
            OriginalOuterVertexIndices = new List<int>();

            SubShapes = new List<Shape>();
        }

        /// <summary>
        /// Points are read last to first, so vertex order is the reverse of the collection. With
        /// closing on, a trailing vertex that Equals the first is dropped: a ring A B C A gives
        /// vertices A C B. This produces edges 0-1 and 1-2, and then CloseOuterLoop adds 2-0.
        /// </summary>
        public Shape(IPointCollection points, bool closeOuterLoop)
            : this()
        {
            int i = points.PointCount - 1;
            while (i >= 0)
            {
                IPoint pt = points.get_Point(i);
                Vertices.Add(new Vertex(pt.X, pt.Y, 0));
                i--;
            }

            if (closeOuterLoop &&
                Vertices.Count > 2 &&
                Vertices[0].Equals(Vertices[Vertices.Count - 1]))
            {
                Vertices.RemoveAt(Vertices.Count - 1);
            }

            i = 0;
            while (i < Vertices.Count)
            {
                OuterVertexIndices.Add(i);
                if (i > 0) OuterEdges.Add(new Edge(i - 1, i, this));
                i++;
            }

            if (closeOuterLoop)
                CloseOuterLoop();
        }

        /// <summary>
        /// Parent, SubShapes and OriginalOuterVertexIndices are not carried into the clone.
        /// </summary>
        public Shape Clone()
        {
            Shape s = new Shape();
            s.Vertices = Util.Clone(Vertices);
            s.OuterEdges = Util.Clone(OuterEdges, s);
            s.InnerEdges = Util.Clone(InnerEdges, s);
            s.OuterVertexIndices.AddRange(OuterVertexIndices);
            s.InnerVertexIndices.AddRange(InnerVertexIndices);
            s.Normal = Normal;
            s.KnownConvex = KnownConvex;

            return s;
        }

        /// <summary>
        /// The sub-shape gets the same Vertices list object, so its edges index parent vertices and
        /// vertices added through either shape appear in both. Its edge and index lists start
        /// empty.
        /// </summary>
        public Shape CreateSubShape()
        {
            Shape s = new Shape();
            s.Vertices = this.Vertices;
            s.Normal = this.Normal;
            s.KnownConvex = KnownConvex;

            s.Parent = this;
            this.SubShapes.Add(s);
            return s;
        }

        /// <summary>
        /// Extent is not cleared here; call RecalcExtent if projecting moves the points.
        /// </summary>
        public void Project(Projection proj)
        {
            foreach (Vertex v in Vertices) proj.Project(v.pt);
        }

        public void RecalcExtent()
        {
            _Extent = null;
        }

        /// <summary>
        /// Follows OuterEdges in list order, taking the first edge's start and then each edge's
        /// end, and leaves out an end that returns to the start. Edges 0-1, 1-2, 2-0 therefore give
        /// vertices 0, 1, 2 once each.
        /// </summary>
        public List<Vertex> GetOuterVertices()
        {
            List<Vertex> list = new List<Vertex>();
            int startIndex = 0;
            foreach (Edge e in this.OuterEdges)
            {
                if (list.Count == 0)
                {
                    startIndex = e.AIndex;
                    list.Add(e.A);
                }
                if (e.BIndex != startIndex) list.Add(e.B);
            }
            return list;
        }

        /// <summary>
        /// Only InnerVertexIndices contribute; vertices reached only through InnerEdges are not
        /// included.
        /// </summary>
        public List<Vertex> GetInnerVertices()
        {
            List<Vertex> list = new List<Vertex>();
            foreach (int i in this.InnerVertexIndices) list.Add(Vertices[i]);
            return list;
        }

        /// <summary>
        /// Closed means the last edge ends where the first begins; fewer than two edges never count
        /// as closed.
        /// </summary>
        public bool OuterLoopClosed
        {
            get
            {
                if (OuterEdges.Count < 2) return false;

                Edge edge1 = OuterEdges[0];
                Edge edge2 = OuterEdges[OuterEdges.Count - 1];
                if (edge1.AIndex == edge2.BIndex) return true;
                return false;
            }
        }

        /// <summary>
        /// Joins the last entry of OuterVertexIndices back to the first, so it relies on that list
        /// being in loop order. Does nothing with fewer than two vertices or when the loop is
        /// already closed.
        /// </summary>
        public void CloseOuterLoop()
        {
            if (OuterVertexIndices.Count < 2 || OuterLoopClosed) return;

            OuterEdges.Add(new Edge(OuterVertexIndices[OuterVertexIndices.Count - 1], OuterVertexIndices[0], this));
        }

        /// <summary>
        /// Removes the last edge only when it ends at the first outer vertex index.
        /// </summary>
        public void UncloseOuterLoop()
        {
            if (OuterEdges.Count < 2) return;

            Edge edge = OuterEdges[OuterEdges.Count - 1];
            if (edge.BIndex == OuterVertexIndices[0]) OuterEdges.Remove(edge);
        }

        /// <summary>
        /// poly.Points are indices into the existing Vertices list, which is left untouched; only
        /// edges and index lists are rebuilt. The closing edge is always added, so Points must not
        /// be empty, and a single point gives an edge from that vertex to itself.
        /// </summary>
        public void SetFromPolygon(Polygon poly)
        {
            OuterEdges.Clear();
            InnerEdges.Clear();
            OuterVertexIndices.Clear();
            InnerVertexIndices.Clear();

            Normal = poly.Normal;
            KnownConvex = poly.KnownConvex;

            int i, a, b;
            a = b = 0;
            for (i = 0; i < poly.Points.Count; i++)
            {
                b = poly.Points[i];
                OuterVertexIndices.Add(b);
                if (i > 0) AddOuterEdge(a, b);
                a = b;
            }
            b = poly.Points[0];
            AddOuterEdge(a, b);
        }

        /// <summary>
        /// Causes the given edge to be split into two at splitPointIndex
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="splitPointIndex"></param>
        public void SplitOuterEdge(Edge edge, int splitPointIndex)
        {
            int edgeIndex;
            int fromIndex = edge.AIndex;
            int toIndex = edge.BIndex;

            // create the new outer edge
            Edge newEdge;
            // The whole edge's length and texture coordinates are read before the edge is
            // shortened, since the interpolation below needs both.
            double currentDistance = edge.LengthXY;
            Vector2 a = edge.A.tx;
            Vector2 b = edge.B.tx;

            // The new edge runs from the split point to the old end. The original edge is then cut
            // back to end at the split point, so from here on edge.B is the split vertex.
            newEdge = new Edge(splitPointIndex, edge.BIndex, this);

            // tweak the original edge to account for split
            edge.BIndex = splitPointIndex;
            edge.Recalc();

            double edgeDistance = edge.LengthXY;
            double splitDistance = newEdge.LengthXY;

            // tweak texture coordinates
            if (!edge.A.tx.Empty)
            {
                // figure new texture coordinates
                if (currentDistance == 0)
                {
                    // A zero-length edge gives no ratio, so the split vertex takes the start's
                    // coordinates.
                    edge.B.tx.Set(a.x, a.y);
                }
                else if (a.x == b.x)
                {
                    // Same interpolation as the general case, with the unchanged coordinate copied
                    // exactly.
                    edge.B.tx.x = a.x;
                    edge.B.tx.y = a.y + ((b.y - a.y) * edgeDistance / currentDistance);
                }
                else if (a.y == b.y)
                {
                    edge.B.tx.y = a.y;
                    edge.B.tx.x = a.x + ((b.x - a.x) * edgeDistance / currentDistance);
                }
                else
                {
                    // Linear interpolation by the ratio of XY lengths. Start (0,0), end (1,0.5),
                    // whole length 10 and a split 4 from the start give (0.4,0.2). This assumes
                    // the split point lies on the edge.
                    edge.B.tx.y = a.y + ((b.y - a.y) * edgeDistance / currentDistance);
                    edge.B.tx.x = a.x + ((b.x - a.x) * edgeDistance / currentDistance);
                }
                edge.B.tx.Empty = false;
            }

            // add the new outer edge after the first
            edgeIndex = OuterEdges.IndexOf(edge);
            // Inserting directly after the shortened edge keeps OuterEdges in loop order.
            OuterEdges.Insert(edgeIndex + 1, newEdge);

            // mimic on parent if there is one
            if (Parent != null)
            {
                // Sub-shapes share the parent's Vertices, so the split index is valid in the
                // parent too. The parent edge with the same start and end is split the same way,
                // and the recursion climbs the whole Parent chain. If the parent has no such edge,
                // nothing changes there.
                Edge parentEdge = Parent.GetOuterEdge(fromIndex, toIndex);
                if (parentEdge != null)
                {
                    // The split index is appended to the end of the parent's OuterVertexIndices,
                    // not at its place in the loop.
                    Parent.OuterVertexIndices.Add(splitPointIndex);
                    Parent.SplitOuterEdge(parentEdge, splitPointIndex);
                }
            }
        }

        public Edge AddInnerEdge(int fromIndex, int toIndex)
        {
            Edge edge = new Edge(fromIndex, toIndex, this);
            InnerEdges.Add(edge);

            return edge;
        }

        /// <summary>
        /// Vertices are located with IndexOf; if either is not in Vertices, nothing is added and
        /// null is returned.
        /// </summary>
        public Edge AddInnerEdge(Vertex from, Vertex to)
        {
            int fromIndex = Vertices.IndexOf(from);
            int toIndex = Vertices.IndexOf(to);
            if (fromIndex >= 0 && toIndex >= 0) return AddInnerEdge(fromIndex, toIndex);
            return null;
        }

        public Edge AddOuterEdge(int fromIndex, int toIndex)
        {
            Edge edge = new Edge(fromIndex, toIndex, this);
            OuterEdges.Add(edge);

            return edge;
        }

        public Edge AddOuterEdge(Vertex from, Vertex to)
        {
            int fromIndex = Vertices.IndexOf(from);
            int toIndex = Vertices.IndexOf(to);
            if (fromIndex >= 0 && toIndex >= 0) return AddOuterEdge(fromIndex, toIndex);
            return null;
        }

        /// <summary>
        /// The new vertices are chained only to each other: the first is not linked to any existing
        /// outer vertex, and the loop is not closed.
        /// </summary>
        public void AddOuterVertices(List<Vertex> vertices)
        {
            bool first;

            int index = Vertices.Count;
            int lastIndex = 0;

            first = true;
            foreach (Vertex v in vertices)
            {
                Vertices.Add(v);
                OuterVertexIndices.Add(index);
                if (!first)
                    OuterEdges.Add(new Edge(lastIndex, index, this));
                else
                    first = false;

                lastIndex = index;
                index++;
            }

            _Extent = null;
        }

        public Vertex AddOuterVertex(double x, double y)
        {
            Vertex v = new Vertex(x, y, 0);
            AddOuterVertex(v);
            return v;
        }

        public void AddOuterVertex(Vertex v)
        {
            // The index is read before the vertex is appended, so it equals the new vertex's
            // position. An edge from the previous outer vertex is added only when one exists.
            int index = Vertices.Count;
            if (OuterVertexIndices.Count > 0)
                OuterEdges.Add(new Edge(OuterVertexIndices[OuterVertexIndices.Count - 1], index, this));
            OuterVertexIndices.Add(index);
            Vertices.Add(v);

            _Extent = null;
        }

        /// <summary>
        /// Reuses a vertex already in Vertices, which is how ear sub-shapes reference the shared
        /// list without adding vertices.
        /// </summary>
        public void AddOuterVertex(int index)
        {
            if (OuterVertexIndices.Count > 0)
                OuterEdges.Add(new Edge(OuterVertexIndices[OuterVertexIndices.Count - 1], index, this));
            OuterVertexIndices.Add(index);

            _Extent = null;
        }

        public Vertex AddInnerVertex(double x, double y)
        {
            Vertex v = new Vertex(x, y, 0);
            AddInnerVertex(v);
            return v;
        }

        public void AddInnerVertex(Vertex v)
        {
            InnerVertexIndices.Add(Vertices.Count);
            Vertices.Add(v);

            _Extent = null;
        }

        /// <summary>
        /// Matches direction exactly, so an edge stored from toIndex to fromIndex is not found;
        /// returns null when nothing matches.
        /// </summary>
        public Edge GetOuterEdge(int fromIndex, int toIndex)
        {
            foreach (Edge e in OuterEdges)
            {
                if (e.AIndex == fromIndex && e.BIndex == toIndex) return e;
            }
            return null;
        }

        public IEnvelope Extent
        {
            get
            {
                // Built from OuterVertexIndices only, in X and Y. Inner vertices are ignored, and
                // an empty outer list yields an envelope at (0,0,0,0).
                if (_Extent == null)
                {
                    double maxX, maxY, minX, minY;
                    maxX = maxY = minX = minY = 0;

                    IEnvelope env;
                    Vector3 pt;
                    bool first;
                    Vertex v;

                    first = true;
                    foreach (int i in OuterVertexIndices)
                    {
                        v = Vertices[i];
                        pt = v.pt;

                        if (first)
                        {
                            first = false;
                            minX = pt.x;
                            maxX = minX;
                            minY = pt.y;
                            maxY = minY;
                        }
                        else
                        {
                            // The else-if is enough because min never exceeds max, so one
                            // coordinate cannot be both a new maximum and a new minimum.
                            if (pt.x > maxX)
                                maxX = pt.x;
                            else if (pt.x < minX)
                                minX = pt.x;

                            if (pt.y > maxY)
                                maxY = pt.y;
                            else if (pt.y < minY)
                                minY = pt.y;
                        }
                    }

                    env = new EnvelopeClass();
                    env.PutCoords(minX, minY, maxX, maxY);
                    _Extent = env;
                }
                return _Extent;
            }
        }

        public EdgeCrossingList GetOuterEdgeCrossings(Vector3 from, Vector3 to)
        {
            EdgeCrossingList list = new EdgeCrossingList();

            Vector3 intHit;
            double fDist;
            intHit = new Vector3();
            List<double> distList = new List<double>();
            // Each intersection value is scaled by this length into a distance from 'from'. Hits
            // within GeomUtil.Epsilon of either end are skipped, and an exactly repeated distance
            // is kept once, as when the segment passes through a vertex shared by two edges.
            double totalDist = from.Subtract(to).Length;

            foreach (Edge edge in OuterEdges)
            {
                fDist = GeomUtil.SegSegIntersection2D(from, to, edge.A.pt, edge.B.pt, intHit) * totalDist;
                if (fDist > GeomUtil.Epsilon && fDist < totalDist - GeomUtil.Epsilon && !distList.Contains(fDist))
                {
                    // intHit is reused across edges, so each crossing stores a clone of it.
                    list.Add(new EdgeCrossing(new Vertex(intHit.Clone()), edge, fDist));
                    distList.Add(fDist);
                }
            }

            list.Sort();

            return list;
        }

        /// <summary>
        /// Casts a segment from a point just past the extent's upper-right corner to the point and
        /// counts crossings; an odd count means inside. For a square 0..10 and point (5,9), the
        /// segment from (11,11) meets only the top edge, at (8,10), so there is one crossing and
        /// the point is inside.
        /// </summary>
        public bool Contains(Vector3 point)
        {
            Vector3 test = new Vector3(Extent.XMax + 1, Extent.YMax + 1, 0);

            EdgeCrossingList intersections = GetOuterEdgeCrossings(test, point);

            return intersections.Count % 2 == 1;
        }

        /// <summary>
        /// The filter is consulted only for an edge nearer than the current best, and ties keep the
        /// earlier edge. If there are no edges, or the filter rejects every one, both the result
        /// and closestPoint are null.
        /// </summary>
        public Edge GetClosestOuterEdge(Vector3 pt, EdgeFilter filter, out Vector3 closestPoint)
        {
            closestPoint = null;
            Edge closestEdge = null;
            double closestDist = 0;
            if (OuterEdges.Count == 0) return null;

            Vector3 point;
            double dist;
            foreach(Edge edge in OuterEdges)
            {
                point = GeomUtil.GetClosestPoint(edge.A.pt, edge.B.pt, pt);
                dist = point.Subtract(pt).Length;
                if (closestEdge == null || dist < closestDist)
                {
                    if (filter == null || filter.Accept(edge))
                    {
                        closestEdge = edge;
                        closestPoint = point;
                        closestDist = dist;
                    }
                }
            }

            return closestEdge;
        }

        /// <summary>
        /// Records each edge's start in edge order, plus the final end for an open loop. The open
        /// chain 0-1-2 and the closed loop 0-1-2-0 therefore both give 0, 1, 2.
        /// </summary>
        public void StoreOriginalOuterVertices()
        {
            this.OriginalOuterVertexIndices.Clear();
            foreach (Edge e in this.OuterEdges)
                OriginalOuterVertexIndices.Add(e.AIndex);
            if (!OuterLoopClosed && OuterEdges.Count > 0)
                OriginalOuterVertexIndices.Add(OuterEdges[OuterEdges.Count - 1].BIndex);
        }

        #region "Build Sub Shapes"

        /// <summary>
        /// Ear clipping: each pass clips the best ear, replacing its two edges with one diagonal,
        /// until fewer than three edges remain, so a square yields two triangles. If a pass finds
        /// no ear, maxSubShapes equals the sub-shape count at the next check and the loop stops,
        /// leaving the remainder unclipped.
        /// </summary>
        public void BuildSimpleSubShapes()
        {
            // The invalid-ear cache belongs to a single run and is reset before it starts.
            _invalidEars = new Dictionary<Edge, bool>();

            Shape ns;
            int i;
            Edge edge1, edge2, edgeNew;
            // Clipping edits this edgeList, not OuterEdges.
            EdgeList edgeList = new EdgeList(OuterEdges);
            // Positions of the outer vertices, used to reject ears that would enclose or touch
            // another vertex.
            List<Vector3> pointList = GetVectorList(this.Vertices, this.OuterVertexIndices);
            Triangle ear;
            int maxSubShapes = -1;

            this.SubShapes.Clear();
            while (edgeList.Count >= 3)
            {
                if (maxSubShapes == this.SubShapes.Count) break;
                maxSubShapes = SubShapes.Count;

                ear = GetEar(edgeList, pointList);
                if (ear != null)
                {
                    edge1 = ear.OuterEdge1;
                    edge2 = ear.OuterEdge2;
                    edgeNew = new Edge(edge1.AIndex, edge2.BIndex, this);

                    // update the original edges
                    i = edgeList.IndexOf(edge1);
                    // These calls only drop the cached invalid flags for the two edges and their
                    // Previous edges, so neighbours are tested again against the changed loop;
                    // OuterEdges itself is not modified.
                    this.RemoveOuterEdge(edge1);
                    this.RemoveOuterEdge(edge2);
                    // The diagonal takes edge1's position, so the consecutive-pair walk in GetEar
                    // still follows the loop.
                    edgeList.Insert(i, edgeNew);
                    edgeList.Remove(edge1);
                    edgeList.Remove(edge2);
                    // The clipped corner is no longer on the loop, so its point must stop blocking
                    // later ears.
                    pointList.Remove(edge1.B.pt);

                    // Each ear becomes a sub-shape with edges a-b, b-c and c-a over the shared
                    // vertex indices.
                    ns = this.CreateSubShape();
                    ns.AddOuterVertex(ear.ai);
                    ns.AddOuterVertex(ear.bi);
                    ns.AddOuterVertex(ear.ci);
                    ns.CloseOuterLoop();
                    ns.RecalcExtent();
                }
            }
        }

        /// <summary>
        /// Tries every consecutive edge pair, wrapping the last edge to the first, and keeps the
        /// ear whose smallest angle is largest, which avoids thin slivers. A failed pair is marked
        /// by its first edge and skipped on later passes until a clip next to it clears the mark.
        /// </summary>
        private Triangle GetEar(List<Edge> outerEdges, List<Vector3> outerPoints)
        {
            Triangle best, ear;
            best = null;

            for (int i = 0; i < outerEdges.Count; i++)
            {
                Edge e1;
                Edge e2;

                e1 = outerEdges[i];
                if (_invalidEars.ContainsKey(e1)) continue;
                e2 = outerEdges[(i + 1) % outerEdges.Count];

                ear = CreateEar(e1, e2, outerEdges, outerPoints);
                if (ear != null)
                {
                    if (best == null || ear.SmallestAngle > best.SmallestAngle)
                        best = ear;
                }
                else
                    _invalidEars[e1] = true;
            }

            return best;
        }

        /// <summary>
        /// Forms the corner p1-p2-p3 from two consecutive edges and returns it as a Triangle with
        /// angle and edges filled in, or null when it cannot be clipped.
        /// </summary>
        private Triangle CreateEar(Edge edge1, Edge edge2, List<Edge> outerEdges, List<Vector3> outerPoints)
        {
            Triangle t = null;
            Vector3 a, b, c, p1, p2, p3, e1, e2;
            int i1, i2, i3;
            double cp;
            double lastCP = -1;

            i1 = edge1.AIndex;
            i2 = edge1.BIndex;
            i3 = edge2.BIndex;

            p1 = edge1.A.pt;
            p2 = edge1.B.pt;
            p3 = edge2.B.pt;

            a = p1.Subtract(p2).Normalize();
            b = p2.Subtract(p3).Normalize();

            if (a.Equals(b))
            {
                // collinear edges.  can't create a triangle from this.
                t = null;
            }
            else if (KnownConvex)
            {
                // if it's convex, no need to check any of following conditions.
                // just create a triangle
                t = new Triangle(p1, p2, p3, i1, i2, i3);
            }
            else
            {
                e1 = p1.Subtract(p2);
                e2 = p2.Subtract(p3);
                // For a Z normal, the Z component of the cross product gives the turn direction;
                // otherwise the X component is used, falling back to Y when it is zero.
                if ((this.Normal == Axis.Z))
                {
                    cp = e1.CrossProductZ(e2);
                }
                else
                {
                    cp = e1.CrossProductX(e2);
                    if (cp == 0) cp = e1.CrossProductY(e2);
                }

                // lastCP is fixed at -1, so this passes only when cp is zero or positive, limiting
                // ears to corners that turn one way. A candidate is then rejected if any outer
                // point lies in the triangle or strictly inside its closing side from p3 to p1.
                if (lastCP * cp <= 0)
                {
                    t = new Triangle(p1, p2, p3, i1, i2, i3);
                    if (ContainsPoints(t, outerPoints, this.Normal) || SegmentHasPoints(p3, p1, outerPoints, this.Normal))
                        t = null;
                }
            }

            if (t != null)
            {
                t.SmallestAngle = GetSmallestAngle(t);
                t.OuterEdge1 = edge1;
                t.OuterEdge2 = edge2;
            }

            return t;
        }

        private void RemoveOuterEdge(Edge e)
        {
            _invalidEars.Remove(e);
            _invalidEars.Remove(e.Previous);
        }

        private List<Vector3> GetVectorList(List<Vertex> vertices, List<int> indices)
        {
            List<Vector3> list = new List<Vector3>();
            if (indices == null)
            {
                foreach (Vertex v in vertices) list.Add(v.pt);
            }
            else
            {
                foreach (int i in indices) list.Add(vertices[i].pt);
            }

            return list;
        }

        /// <summary>
        /// Each interior angle is pi minus the angle between consecutive edge directions. A right
        /// isosceles triangle gives pi/2, pi/4 and pi/4, so pi/4 is returned.
        /// </summary>
        private double GetSmallestAngle(Triangle tri)
        {
            double a1 = Math.PI - (tri.b.Subtract(tri.a).Angle(tri.c.Subtract(tri.b)));
            double a2 = Math.PI - (tri.c.Subtract(tri.b).Angle(tri.a.Subtract(tri.c)));
            double a3 = Math.PI - (tri.a.Subtract(tri.c).Angle(tri.b.Subtract(tri.a)));
            return Math.Min(a1, Math.Min(a2, a3));
        }

        private bool ContainsPoints(Triangle tri, List<Vector3> points, Axis normal)
        {
            foreach(Vector3 v in points)
            {
                if (tri.Contains(v, normal)) return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for any point, other than the two end objects, lying strictly between from and to.
        /// For each axis in the plane a parameter t is found. Where the segment is flat on an axis,
        /// the point must match on that axis and t comes from the other axis; otherwise both t
        /// values must agree. With normal Z, from (0,0,0), to (4,0,0) and point (1,0,0), Y matches
        /// and t = 0.25, so the result is true.
        /// </summary>
        private bool SegmentHasPoints(Vector3 from, Vector3 to, List<Vector3> points, Axis normal)
        {
            // uses float comparison for each point since we're dealing with floating points
            Vector3 start = from;
            Vector3 line = to.Subtract(from);

            double cX, cY, cZ, pct;
            cX = cY = cZ = pct = 0;
            bool xMatch, yMatch, zMatch, valid;

            foreach (Vector3 comp in points)
            {
                // Ends are skipped by reference, so an equal point held in another object is still
                // tested.
                if (object.ReferenceEquals(comp, from) || object.ReferenceEquals(comp, to)) continue;

                xMatch = false;
                yMatch = false;
                zMatch = false;
                valid = true;
                if (normal != Axis.X)
                {
                    // compute the X factor
                    if (line.x == 0)
                    {
                        if (GeomUtil.FloatsEqual(start.x, comp.x))
                            xMatch = true;
                        else
                            valid = false;
                    }
                    else
                        cX = (comp.x - start.x) / line.x;
                }

                if (normal != Axis.Y)
                {
                    // compute the Y factor
                    if (line.y == 0)
                    {
                        if (GeomUtil.FloatsEqual(start.y, comp.y))
                            yMatch = true;
                        else
                            valid = false;
                    }
                    else
                        cY = (comp.y - start.y) / line.y;
                }

                if (normal != Axis.Z)
                {
                    // compute the Z factor
                    if (line.z == 0)
                    {
                        if (GeomUtil.FloatsEqual(start.z, comp.z))
                            zMatch = true;
                        else
                            valid = false;
                    }
                    else
                        cZ = (comp.z - start.z) / line.z;
                }

                if (xMatch && normal != Axis.X)
                {
                    // get the factor from a point that isn't completely sketchy
                    pct = normal == Axis.Z ? cY : cZ;
                }
                else if (yMatch && normal != Axis.Y)
                {
                    // get the factor from a point that isn't completely sketchy
                    pct = normal == Axis.X ? cZ : cX;
                }
                else if (zMatch && normal != Axis.Z)
                {
                    // get the factor from a point that isn't completely sketchy
                    pct = normal == Axis.X ? cY : cX;
                }
                else if (GeomUtil.FloatsEqual(cX, cY) && normal == Axis.Z ||
                    GeomUtil.FloatsEqual(cX, cZ) && normal == Axis.Y ||
                    GeomUtil.FloatsEqual(cY, cZ) && normal == Axis.X)
                {
                    // points are apparently on the line.
                    pct = normal == Axis.X ? cY : cX;
                }
                else
                    valid = false;

                // t of exactly 0 or 1 falls on an end, so only points strictly inside the segment
                // count.
                if (valid && pct > 0 && pct < 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keyed by the first edge of a failed pair; only the key matters, since the value is
        /// always true.
        /// </summary>
        private Dictionary<Edge, bool> _invalidEars;

        #endregion
    }

    /// <summary>
    /// Crossings kept in distance order, with a count of distinct distances.
    /// </summary>
    public class EdgeCrossingList : List<EdgeCrossing>
    {
        public class EdgeCrossingComparer : IComparer<EdgeCrossing>
        {
            public int Compare(EdgeCrossing x, EdgeCrossing y)
            {
                return x.Distance.CompareTo(y.Distance);
            }
        }

        /// <summary>
        /// Stays -1 until Sort has run.
        /// </summary>
        private int _CrossingCount = -1;
        public int CrossingCount { get { return _CrossingCount; } }

        /// <summary>
        /// Hides List.Sort(). After sorting, each distance larger than the one before adds one to
        /// the count, so distances 2, 2, 5 give a count of 2.
        /// </summary>
        public void Sort()
        {
            base.Sort(new EdgeCrossingComparer());
            double lastDist = -1;
            _CrossingCount = 0;
            foreach (EdgeCrossing c in this)
            {
                if (c.Distance > lastDist) _CrossingCount++;
                lastDist = c.Distance;
            }
        }
    }

    /// <summary>
    /// One crossing: the new vertex at the hit point, the outer edge crossed, and the distance from
    /// the segment start.
    /// </summary>
    public class EdgeCrossing
    {
        public Vertex Location;
        public Edge Edge;
        public double Distance;

        public EdgeCrossing(Vertex location, Edge edge, double distance)
        {
            Location = location;
            Edge = edge;
            Distance = distance;
        }
    }
}
