using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geometry;
using ZalroFen.Shared;
using System.Diagnostics;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// Splits a shape into triangles (ModelFace index triples into shape.Vertices) by repeatedly
	/// clipping triangles off a shrinking ring of outer edges. Neighbor and invalid-ear caches are
	/// instance state, so one instance must not triangulate two shapes at once.
	/// </summary>
	public class PolygonTriangleGenerator
	{
		private Terrain _terrain;
		private Projection _proj;
		/// <summary>
		/// For each current outer edge, the inner vertex indices that may form a triangle with it.
		/// Entries must be rebuilt whenever an edge joins the ring and dropped when it leaves.
		/// </summary>
		private Dictionary<Edge, List<int>> _edgeNeighbors;
		/// <summary>
		/// Outer edges whose ear test already failed; GetEar skips them until RemoveOuterEdge
		/// clears them because a neighboring edge changed.
		/// </summary>
		private Dictionary<Edge, bool> _invalidEars;
		/// <summary>
		/// Inner points count as neighbors only within this squared distance of both edge ends.
		/// With no terrain it is 0, so only points that coincide with both ends qualify. A grid
		/// size of length 10 gives 100.
		/// </summary>
		private double _maxNeighborSquaredDistance;

		public PolygonTriangleGenerator()
		{
			_invalidEars = new Dictionary<Edge, bool>();
			_edgeNeighbors = new Dictionary<Edge, List<int>>();
			_terrain = null;
		}

		public Terrain Terrain
		{
			get { return _terrain; }
			set { _terrain = value; }
		}
		public Projection SurfaceProjection
		{
			get { return _proj; }
			set { _proj = value; }
		}

		/// <summary>
		/// Both paths return true even when triangles stop being found, so a partial face list can
		/// come back without any signal.
		/// </summary>
		public bool Triangulate(Shape shape, bool conformToTerrain, out List<ModelFace> faces)
		{
			if (conformToTerrain)
				return TriangulateAndConform(shape, out faces);
			else
				return Triangulate(shape, out faces);
		}

		// If shape is a multishape, creates triangles for all subshapes, needed because triangulation
		// does not work for multi-shapes even if they are all simple shapes.
		private bool TriangulateAndConform(Shape shape, out List<ModelFace> faces)
		{
			// Recomputed on every call, including recursive ones, so it follows whatever Terrain
			// is set at call time.
			if (_terrain == null)
			{
				_maxNeighborSquaredDistance = 0;
			}
			else
			{
				_maxNeighborSquaredDistance = _terrain.GridSize.Length * _terrain.GridSize.Length;
			}

			faces = new List<ModelFace>();
			if (shape.SubShapes.Count > 0)
			{
				foreach (Shape subShape in shape.SubShapes)
				{
					List<ModelFace> tempFaces;
					TriangulateAndConform(subShape, out tempFaces);
					faces.AddRange(tempFaces);
				}
			}
			else
			{
				EdgeList outerEdges = new EdgeList(shape.OuterEdges);
				List<Vector3>	remainingOuterPoints = GetVectorList(shape.Vertices, shape.OuterVertexIndices);
				List<int> remainingInnerIndices = new List<int>(shape.InnerVertexIndices);
				List<Vector3> remainingInnerPoints = GetVectorList(shape.Vertices, shape.InnerVertexIndices);
				List<Edge> innerEdges = new List<Edge>(shape.InnerEdges);

				foreach (Edge outerEdge in outerEdges)
					BuildNeighborhood(outerEdge, shape, remainingInnerIndices, innerEdges, outerEdges);
			
				int prevFaceCount = -1;
				// Runs while inner points remain or a closed ring of at least three edges is left.
				// The face-count check below stops it when a pass adds nothing, so unreachable
				// inner points cannot loop forever.
				while (remainingInnerPoints.Count > 0 || outerEdges.Count >= 3)
				{
					if (prevFaceCount == faces.Count)
						break;					//	No more triangles were created, we're done
					prevFaceCount = faces.Count;
					ModelFace face = null;
					// First get any triangles that include inner points
					Triangle tri = GetInnerTriangle(shape, remainingInnerIndices, innerEdges, outerEdges);
					if (tri != null)
					{
						// This triangle includes at least one inner point, so process it here
						int outerEdgeIndex = outerEdges.IndexOf(tri.OuterEdge1);
						Edge edge1 = new Edge(tri.ci, tri.bi, shape);
						if (tri.InnerEdge1 != null)
							edge1.TerrainEdge = tri.InnerEdge1.TerrainEdge;
						outerEdges.Insert(outerEdgeIndex, edge1);
						
						Edge edge2 = new Edge(tri.ai, tri.ci, shape);
						if (tri.InnerEdge2 != null)
							edge2.TerrainEdge = tri.InnerEdge2.TerrainEdge;
						outerEdges.Insert(outerEdgeIndex, edge2);
						
						outerEdges.Remove(tri.OuterEdge1);
						// Must run before BuildNeighborhood on the new edges, because it also
						// clears the invalid-ear flags next to the removed edge.
						RemoveOuterEdge(tri.OuterEdge1);
						
						remainingInnerPoints.Remove(tri.c);

						remainingInnerIndices.Remove(tri.ci);
						// The point joins the outer ring, so it is dropped from every cached
						// neighborhood to keep it from being used as an inner apex again.
						RemoveInnerIndex(tri.ci);

						remainingOuterPoints.Add(tri.c);

						BuildNeighborhood(edge1, shape, remainingInnerIndices, innerEdges, outerEdges);
						BuildNeighborhood(edge2, shape, remainingInnerIndices, innerEdges, outerEdges);

						if (tri.InnerEdge1 != null)
							innerEdges.Remove(tri.InnerEdge1);
						if (tri.InnerEdge2 != null)
							innerEdges.Remove(tri.InnerEdge2);

						face = new ModelFace(tri.ai, tri.bi, tri.ci);
					}
					else 
					{
						// Otherwise handle the other kind of ears
						tri = GetEar(shape, innerEdges, outerEdges, remainingOuterPoints);
						if (tri != null)
						{
							Edge outerEdge1 = tri.OuterEdge1;
							Edge outerEdge2 = tri.OuterEdge2;

							// Remove the two outer edges
							Edge edge = new Edge(outerEdge1.AIndex, outerEdge2.BIndex, shape);
							
							// The index is taken before removals, so the new edge goes where
							// outerEdge1 was and ring order holds.
							int outerEdgeIndex = outerEdges.IndexOf(outerEdge1);
							RemoveOuterEdge(outerEdge1);
							RemoveOuterEdge(outerEdge2);
							outerEdges.Insert(outerEdgeIndex, edge);
							outerEdges.Remove(outerEdge1);
							outerEdges.Remove(outerEdge2);

							remainingOuterPoints.Remove(outerEdge1.B.pt);

							// Remove the edge of the inner polygon that they might have shared
							if (tri.InnerEdge1 != null)
								innerEdges.Remove(tri.InnerEdge1);
							BuildNeighborhood(edge, shape, remainingInnerIndices, innerEdges, outerEdges);
							face = new ModelFace(tri.ai, tri.bi, tri.ci);
						}
					}
					if (face != null)
						faces.Add(face);
					// Fewer than three edges cannot close a triangle. Clearing them lets the loop
					// end once inner points are also gone.
					if (outerEdges.Count < 3)
						outerEdges.Clear();
				}
			}
			return true;
		}

		private ModelFace CreateFace(Shape shape, Vector3 a, Vector3 b, Vector3 c, Dictionary<Vector3, int> addedPoints)
		{
			int ai = GetOrAddVertex(shape, a, addedPoints);
			int bi = GetOrAddVertex(shape, b, addedPoints);
			int ci = GetOrAddVertex(shape, c, addedPoints);

			return new ModelFace(ai, bi, ci);
		}

		/// <summary>
		/// Reuses an existing index for a point already added, so triangles share vertices instead
		/// of duplicating them. Adding a vertex grows shape.Vertices.
		/// </summary>
		private int GetOrAddVertex(Shape shape, Vector3 pt, Dictionary<Vector3, int> addedPoints)
		{
			int index;
			if (addedPoints.ContainsKey(pt))
			{
				index = addedPoints[pt];
			}
			else
			{
				index = shape.Vertices.Count;
				shape.Vertices.Add(new Vertex(pt));
				addedPoints[pt] = index;
			}
			return index;
		}

		private void ConformTerrainQuad(Shape shape, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Dictionary<Vector3, int> addedPoints)
		{
		}

		/// <summary>
		/// Caches Contains results per point, because the same grid points are tested by several
		/// neighboring cells.
		/// </summary>
		private bool ShapeContains(Shape shape, Vector3 pt, Dictionary<Vector3, bool> containedPoints)
		{
			bool contains;
			if (containedPoints.ContainsKey(pt))
			{
				contains = containedPoints[pt];
			}
			else
			{
				contains = shape.Contains(pt);
				containedPoints[pt] = contains;
			}
			return contains;
		}


		//	Process the given shape and create faces between vertices
		private bool Triangulate(Shape shape, out List<ModelFace> faces)
		{
			List<Edge> innerEdges = new List<Edge>();

			if (_terrain == null)
			{
				_maxNeighborSquaredDistance = 0;
			}
			else
			{
				_maxNeighborSquaredDistance = _terrain.GridSize.Length * _terrain.GridSize.Length;
			}

			faces = new List<ModelFace>();
			if (shape.SubShapes.Count > 0)
			{
				foreach (Shape subShape in shape.SubShapes)
				{
					List<ModelFace> tempFaces;
					Triangulate(subShape, out tempFaces);
					faces.AddRange(tempFaces);
				}
			}
			else
			{
				EdgeList outerEdges = new EdgeList(shape.OuterEdges);
				List<Vector3> remainingOuterPoints = GetVectorList(shape.Vertices, shape.OuterVertexIndices);

				int prevFaceCount = -1;
				// No inner points are used here; plain ear clipping runs until fewer than three
				// ring edges remain.
				while (outerEdges.Count >= 3 )
				{
					// A pass without a new face means no valid ear is left. The remaining ring is
					// drawn in the previewer for inspection when one exists.
					if (prevFaceCount == faces.Count)
					{
						//	No more triangles were created, this is bad
						if (ExportPreviewer.Instance == null)
							break;
						foreach (Edge edge in outerEdges)
						{
							ExportPreviewer.Instance.AddFeatureLine(edge.A.pt.x,
								edge.A.pt.y, edge.B.pt.x, edge.B.pt.y, faces.Count.ToString());
						}
						break;
					}
					prevFaceCount = faces.Count;
					ModelFace face = null;
					// Handle the ears
					Triangle tri = GetEar(shape, innerEdges, outerEdges, remainingOuterPoints);
					if (tri != null)
					{
						Edge outerEdge1 = tri.OuterEdge1;
						Edge outerEdge2 = tri.OuterEdge2;

						// Remove the two outer edges
						Edge edge = new Edge(outerEdge1.AIndex, outerEdge2.BIndex, shape);

						int outerEdgeIndex = outerEdges.IndexOf(outerEdge1);
						RemoveOuterEdge(outerEdge1);
						RemoveOuterEdge(outerEdge2);
						outerEdges.Insert(outerEdgeIndex, edge);
						outerEdges.Remove(outerEdge1);
						outerEdges.Remove(outerEdge2);

						remainingOuterPoints.Remove(outerEdge1.B.pt);

						face = new ModelFace(tri.ai, tri.bi, tri.ci);
						faces.Add(face);

					}
				}
			}
			return true;
		}



		/// <summary>
		/// Find the first triangle that contains at least one inner point. Inner triangles always
		/// have one point on an outer edge, one point on an inner edge, and one point that is not
		/// on an edge. The point on the outer edge moves an edge from the outer shape to the inner shape.
		/// The middle point gets moved to the outer shape. The point not on an edge is removed entirely.
		/// Returns the topmost inner triangle. You must ensure that innerIndices is not null.
		/// </summary>
		/// <param name="shape">The shape that innerIndices, innerEdges and outerEdges are associated with.</param>
		/// <param name="innerIndices">Vertices in the shape that are not on an edge.</param>
		/// <param name="innerEdges">Edges that make up the inner shape.</param>
		/// <param name="outerEdges">Edges that make up the outer shape.</param>
		/// <returns>Returns the first inner triangle found along the outer shape.</returns>
		private Triangle GetInnerTriangle(Shape shape, List<int> innerIndices, List<Edge> innerEdges,
																				List<Edge> outerEdges)
		{
			foreach (Edge outerEdge in outerEdges)
			{
				int ai = outerEdge.AIndex;
				int bi = outerEdge.BIndex;
				Vector3 a = outerEdge.A.pt;
				Vector3 b = outerEdge.B.pt;
				// Neighbor lists come from BuildNeighborhood, so every ring edge must have an
				// entry or this lookup throws.
				foreach (int ci in _edgeNeighbors[outerEdge])
				{
					Vector3 c = shape.Vertices[ci].pt;
					Triangle tri;
					// Make sure that this is a valid inner triangle
					LineSide side = GeomUtil.SegmentSide(a,b,c);
					// Collinear apexes are taken as points on the left, so the new edges a-c and
					// c-b keep the ring's order. Points on the right side are rejected.
					if (side == LineSide.Neither || side == LineSide.Left)
						tri = new Triangle(a,b,c,ai,bi,ci);
					else
						tri = null;
					if (tri != null)
					{
						tri.OuterEdge1 = outerEdge;
						tri.SmallestAngle = GetSmallestAngle(tri);
						tri.InnerEdge1 = GetEdge(ci, bi, innerEdges);
						tri.InnerEdge2 = GetEdge(ai, ci, innerEdges);
						tri.InnerEdgeCount = (tri.InnerEdge1 == null ? 0 : 1) +
											(tri.InnerEdge2 == null ? 0 : 1);

						return tri;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Find the first triangle that is an outer ear.
		/// </summary>
		/// <param name="shape">The shape that innerEdges, outerEdges and outerPoints are associated with.</param>
		/// <param name="innerEdges">Edges that make up the inner shape.</param>
		/// <param name="outerEdges">Edges that make up the outer shape.</param>
		/// <param name="outerPoints">Vertices in the outer shape.</param>
		/// <returns>Returns the first outer ear triangle found.</returns>
		private Triangle GetEar(Shape shape, List<Edge> innerEdges, List<Edge> outerEdges, List<Vector3> outerPoints)
		{
			// Edges wrap around: the last edge pairs with the first, matching a closed ring.
			for (int i = 0; i < outerEdges.Count; i++)
			{
				Edge edge1 = outerEdges[i];
				if (!_invalidEars.ContainsKey(edge1))
				{
					Edge edge2 = outerEdges[(i + 1) % outerEdges.Count];
					Triangle triangle = CreateEar(shape, edge1, edge2, innerEdges, outerEdges, outerPoints);
					if (triangle != null)
						return triangle;
					// Caching the failure avoids retesting this edge on every pass until one of
					// its neighbors changes.
					_invalidEars[edge1] = true;
				}
			}
			return null;
		}

		/// <summary>
		/// Creates an outer ear. These triangles always have two points that are both on the outer edge,
		/// both are on edge of the shapes (edge1 and edge2). The point on the convex bend is removed entirely,
		/// and an outer edge is moved to an inner edge. This can only be done if the angle of the ear is convex
		/// from the shape and does not overlap part of the shape already. This is done by making sure that the
		/// triangles are all in the right order (clockwise or counter-clockwise), and that no inner edges cross
		/// through the new triangle, or contain a point that is inside the new triangle.
		/// </summary>
		/// <param name="shape">The shape that innerEdges, outerEdges and outerPoints are associated with.</param>
		/// <param name="edge1">One of the edges in that form the first outer side of the ear.</param>
		/// <param name="edge2">One of the edges in that form the second outer side of the ear.</param>
		/// <param name="innerEdges">Edges that make up the inner shape.</param>
		/// <param name="outerEdges">Edges that make up the outer shape.</param>
		/// <param name="outerPoints">Vertices in the outer shape.</param>
		/// <returns>Returns the ear generated from the two given outer edges.</returns>
		private Triangle CreateEar(Shape shape, Edge edge1, Edge edge2,
																List<Edge> innerEdges, List<Edge> outerEdges,
																List<Vector3> outerPoints)
		{
			Triangle ear = null;
			Vector3 vector1, vector2, a, b, c;
			int ai, bi, ci;

			double crossVal, prevCrossVal = -1;
			ai = edge1.AIndex;
			bi = edge1.BIndex;
			ci = edge2.BIndex;
			a = edge1.A.pt;
			b = edge1.B.pt;
			c = edge2.B.pt;
			vector1 = a.Subtract(b).Normalize();
			vector2 = b.Subtract(c).Normalize();
			// Equal normalized directions mean a, b and c are collinear in the same direction. No
			// triangle is made and null is returned.
			if (!vector1.Equals(vector2))
			{
				ear = null;
				if (shape.KnownConvex)
				{
					ear = new Triangle(a, b, c, ai, bi, ci);
				}
				else
				{
					Vector3 temp1 = a.Subtract(b);
					Vector3 temp2 = b.Subtract(c);
					if (shape.Normal == Axis.Z)
						crossVal = temp1.CrossProductZ(temp2);
					else
					{
						crossVal = temp1.CrossProductX(temp2);
						if (crossVal == 0)
							crossVal = temp1.CrossProductY(temp2);
					}
					// prevCrossVal is fixed at -1, so this accepts only a non-negative cross
					// product. The ring winding must make convex bends positive under this sign.
					if (prevCrossVal * crossVal <= 0)
					{
						// Create the triangle but make sure that we aren't overlapping part of the shape incorrectly
						ear = new Triangle(a, b, c, ai, bi, ci);
						// When a-c is already an inner edge, the ear closes against existing
						// geometry and the crossing and containment tests are skipped.
						ear.InnerEdge1 = GetEdge(ai, ci, innerEdges);
						if (ear.InnerEdge1 == null)
						{
							if (SegmentCrossesEdge(a, c, innerEdges) || ContainsPoints(ear, outerPoints, shape.Normal) ||
								SegmentHasPoints(c, a, outerPoints, shape.Normal))
								ear = null;
						}
					}
				}
				if (ear != null)
				{
					ear.SmallestAngle = GetSmallestAngle(ear);
					ear.InnerEdgeCount = (ear.InnerEdge1 == null ? 0 : 1);
					ear.OuterEdge1 = edge1;
					ear.OuterEdge2 = edge2;
				}
			}
			return ear;
		}

		/// <summary>
		/// Gets a list of Vector3s that are selected by the given indices in the given list. If indices
		/// is null, all vertices are returned.
		/// </summary>
		/// <param name="vertices">List of vertices containing the points to be exported.</param>
		/// <param name="indices">The indices to be exported</param>
		/// <returns>Returns the list of vertices specified by the given list of indices.</returns>
		private List<Vector3> GetVectorList(List<Vertex> vertices, List<int> indices)
		{
			List<Vector3> list = new List<Vector3>();
			if (indices == null)
			{
				foreach(Vertex vertex in vertices)
					list.Add(vertex.pt);
			}
			else
			{
				foreach(int index in indices)
					list.Add(vertices[index].pt);
			}
			return list;
		}

		/// <summary>
		/// Builds a neighborhood of inner points for the given edge. The neighborhood is defined as
		/// inner points within the maximum neighbor distance of both ends of the edge that either share
		/// inner edges with both ends, or can be reached from both ends without crossing an edge.
		/// </summary>
		/// <param name="e">The edge to build the neighborhood for</param>
		/// <param name="shape">The shape that innerIndices, innerEdges and outerEdges are associated with</param>
		/// <param name="innerIndices">The list of vertex indices in the shape that are part of the inner shape</param>
		/// <param name="innerEdges">The edges of the inner shape</param>
		/// <param name="outerEdges">The edges of the outer shape</param>
		private void BuildNeighborhood(Edge e, Shape shape, List<int> innerIndices,
																	List<Edge> innerEdges, List<Edge> outerEdges)
		{
			Vector3 a, b, c;
			List<int> neighbors = new List<int>();

			a = e.A.pt;
			b = e.B.pt;
			foreach (int innerIndex in innerIndices)
			{
				c = shape.Vertices[innerIndex].pt;
				// The cheap distance test comes first; edge-crossing tests scale with the number
				// of edges.
				if (a.SquaredDistance(c) <= _maxNeighborSquaredDistance &&
					b.SquaredDistance(c) <= _maxNeighborSquaredDistance)
				{
					// Easy first pass that doesn't rely on slow edge crossing test
					Edge edge1 = GetEdge(e.AIndex, innerIndex, innerEdges);
					Edge edge2 = GetEdge(e.BIndex, innerIndex, innerEdges);
					if (edge1 != null && edge2 != null)
					{
						neighbors.Add(innerIndex);
					}
					else 
					{
						// More careful check that doesn't allow neighbors that wrap around the side of the shape
						if ( !SegmentCrossesEdge(a, c, outerEdges) && !SegmentCrossesEdge(b, c, outerEdges) &&
							!SegmentCrossesEdge(a, c, innerEdges) && !SegmentCrossesEdge(b, c, innerEdges) )
						{
							neighbors.Add(innerIndex);
						}
					}
				}
			}
			_edgeNeighbors[e] = neighbors;
		}
		
		private void RemoveInnerIndex(int i)
		{
			foreach (KeyValuePair<Edge, List<int>> edgeHood in _edgeNeighbors)
				edgeHood.Value.Remove(i);
		}

		private void RemoveOuterEdge(Edge e)
		{
			_edgeNeighbors.Remove(e);
			// Make sure not to skip over any edges, some might be skipped because they
			// are convex, and so work for both edges.
			_invalidEars.Remove(e);
			// Also clears the preceding edge, since its ear used this edge as its second side.
			_invalidEars.Remove(e.Previous);
		}

		private int CountEdgesUsed(Triangle tri, List<Edge> edges)
		{
			int count = 0;
			foreach ( Edge edge in edges)
			{
				if (tri.ai == edge.AIndex && tri.bi == edge.BIndex ||
					tri.ai == edge.BIndex && tri.bi == edge.AIndex ||
					tri.ai == edge.AIndex && tri.ci == edge.BIndex ||
					tri.ai == edge.BIndex && tri.ci == edge.AIndex ||
					tri.bi == edge.AIndex && tri.ci == edge.BIndex ||
					tri.bi == edge.BIndex && tri.ci == edge.AIndex )
				{
					count++;
				}
			}
			return count;
		}

		private Edge GetEdge(int point1Index, int point2Index, List<Edge> edges)
		{
			foreach (Edge e in edges)
			{
				if (e.AIndex == point1Index && e.BIndex == point2Index ||
					e.AIndex == point2Index && e.BIndex == point1Index)
				{
					return e;
				}
			}
			return null;
		}

		private double GetSmallestAngle(Triangle tri)
		{
			// Each value is pi minus the angle between consecutive side directions, which is the
			// interior angle at a vertex. For a right isosceles triangle the values are pi/2, pi/4
			// and pi/4.
			double degA = Math.PI - tri.b.Subtract(tri.a).Angle(tri.c.Subtract(tri.b));
			double degB = Math.PI - tri.c.Subtract(tri.b).Angle(tri.a.Subtract(tri.c));
			double degC = Math.PI - tri.a.Subtract(tri.c).Angle(tri.b.Subtract(tri.a));
			return Math.Min(degA, Math.Min(degB, degC));
		}

		/// <summary>
		/// Tests whether any point lies strictly inside segment from-&gt;to, comparing only the two
		/// axes that are not the shape normal. Endpoints and t equal to exactly 0 or 1 do not
		/// count.
		/// </summary>
		private bool SegmentHasPoints(Vector3 from, Vector3 to, List<Vector3> points, Axis normal)
		{
			Vector3 start = from;
			Vector3 vec = to.Subtract(from);
			double altT1 = 0, altT2 = 0, altT3 = 0, t = 0;
			foreach (Vector3 pt in points)
			{
				if (pt == from || pt == to)
					// To be safe, ignore trivial results of being equal to an end point
					continue;
				bool xParallel = false, yParallel = false, zParallel = false, valid = true;
				if (normal != Axis.X)
				{
					// A zero component along an axis means that coordinate must match the start
					// point; otherwise the point cannot be on the segment.
					if (vec.x == 0)
					{
						if (GeomUtil.FloatsEqual(start.x, pt.x))
							xParallel = true;
						else
							valid = false;
					}
					else
						altT1 = (pt.x - start.x) / vec.x;
				}
				if (normal != Axis.Y)
				{
					if (vec.y == 0)
					{
						if (GeomUtil.FloatsEqual(start.y, pt.y))
							yParallel = true;
						else
							valid = false;
					}
					else
						altT2 = (pt.y - start.y) / vec.y;
				}
				if (normal != Axis.Z)
				{
					if (vec.z == 0)
					{
						if (GeomUtil.FloatsEqual(start.z, pt.z))
							zParallel = true;
						else
							valid = false;
					}
					else
						altT3 = (pt.z - start.z) / vec.z;
				}
				if (xParallel && normal != Axis.X)
					t = normal == Axis.Z ? altT2 : altT3;
				else if (yParallel && normal != Axis.Y)
					t = normal == Axis.X ? altT3 : altT1;
				else if (zParallel && normal != Axis.Z)
					t = (normal == Axis.X ? altT2 : altT1);
				else if (GeomUtil.FloatsEqual(altT1, altT2) && normal == Axis.Z ||
					GeomUtil.FloatsEqual(altT1, altT3) && normal == Axis.Y ||
					GeomUtil.FloatsEqual(altT2, altT3) && normal == Axis.X)
					t = normal == Axis.X ? altT2 : altT1;
				else
					valid = false;
				if (valid && t > 0 && t < 1)
					return true;
			}
			return false;
		}

		private bool ContainsPoints(Triangle tri, List<Vector3> points, Axis normal)
		{
			foreach (Vector3 pt in points)
			{
				if (tri.Contains(pt, normal))
				{
					return true;
				}
			}
			return false;
		}

		private bool SegmentCrossesEdge(Vector3 from, Vector3 to, List<Edge> edges)
		{
			Vector3 aPt, bPt;
			double crossVal;

			foreach (Edge edge in edges)
			{
				aPt = edge.A.pt;
				bPt = edge.B.pt;
				if (aPt != from || bPt != to)
				{
					if (aPt != to || bPt != from )
					{
						crossVal = GeomUtil.SegSegIntersection2D(from, to, aPt, bPt, null);
						// Epsilon trimming ignores touches at either end, so edges that share a
						// vertex with the segment do not count as crossings.
						if (crossVal > GeomUtil.Epsilon && crossVal < 1 - GeomUtil.Epsilon)
							return true;
					}
				}
			}
			return false;
		}

		private class TriangleSorter : IComparer<Triangle>
		{
			public int Compare(Triangle x, Triangle y)
			{
				if (x.InnerEdgeCount > y.InnerEdgeCount)
					return -1;
				else if (x.InnerEdgeCount < y.InnerEdgeCount)
					return 1;
				else
					return -1 * x.SmallestAngle.CompareTo(y.SmallestAngle);
			}
		}

		#region Terrain Conforming
		private List<TerrainTriangle> GetTerrainTriangles(IPolygon boundary)
		{
			List<TerrainTriangle> list;
			if (_terrain != null)
			{
				// Terrain works in the surface projection, so the boundary envelope is projected
				// before querying; SurfaceProjection must be set whenever Terrain is.
				IEnvelope projEnv = _proj.Project(boundary.Envelope);
				list = _terrain.GetTriangles(new BoundingBox(projEnv));
			}
			else
			{
				list = new List<TerrainTriangle>();
			}
			return list;
		}

		private List<Vector3> GetTerrainVertices(IPolygon mask)
		{
			List<Vector3> list = new List<Vector3>();
			if (_terrain != null)
			{
				List<TerrainNode> nodes;
				IPoint pt = new PointClass();

				IRelationalOperator relOp = (IRelationalOperator)mask;
				IEnvelope projEnv = _proj.Project(mask.Envelope);
				nodes = _terrain.GetNodes(new BoundingBox(projEnv));
				foreach (TerrainNode node in nodes)
				{
					pt.X = node.x;
					pt.Y = node.y;
					// Nodes are mapped back to map coordinates before the containment test,
					// because the mask is in map space.
					pt = _proj.Inverse(pt);
					if (relOp.Contains(pt))
					{
						list.Add(new Vector3(pt.X, pt.Y, 0.0));
					}
				}
			}
			return list;
		}

		#endregion

		/// <summary>
		/// Points are added in reverse index order, and the polygon is closed before it is
		/// returned.
		/// </summary>
		public static IPolygon MakePolygon(List<Vertex> points, List<int> indices,
																IProjectedCoordinateSystem projection)
		{
			IPointCollection4 shape = new PolygonClass();
			IPoint pt;
			
			if (indices == null)
			{
				for (int i = points.Count - 1; i >= 0; i--)
				{
					pt = new PointClass();
					pt.PutCoords(points[i].pt.x, points[i].pt.y);
					shape.AddPoints(1, ref pt);
				}
			}
			else
			{
				for (int i = indices.Count - 1; i >= 0; i--)
				{
					int index = indices[i];
					pt = new PointClass();
					pt.PutCoords(points[index].pt.x, points[index].pt.y);
					shape.AddPoints(1, ref pt);
				}
			}
			((IGeometry)shape).SpatialReference = projection;
			((IPolygon)shape).Close();
			return (IPolygon)shape;
		}

		public static IPolygon MakePolygon(List<Vertex> points, ModelFace face, 
            IProjectedCoordinateSystem projection)
		{
			List<Vector3> pointsvector = Util.GetCoords(points);
			return MakePolygon(pointsvector, face, projection);
		}

		/// <summary>
		/// Vertices go in C, B, A order, the reverse of the face's own order, and only x and y are
		/// used.
		/// </summary>
		public static IPolygon MakePolygon(List<Vector3> points, ModelFace face, 
			IProjectedCoordinateSystem projection)
		{
			IPointCollection shape = new PolygonClass();
			IPoint pt = new PointClass();
			pt.PutCoords(points[face.C].x, points[face.C].y);
			shape.AddPoints(1, ref pt);

			pt = new PointClass();
			pt.PutCoords(points[face.B].x, points[face.B].y);
			shape.AddPoints(1, ref pt);

			pt = new PointClass();
			pt.PutCoords(points[face.A].x, points[face.A].y);
			shape.AddPoints(1, ref pt);
			((IGeometry)shape).SpatialReference = projection;
			((IPolygon)shape).Close();
			return (IPolygon)shape;
		}
		private void AddPoint(IPointCollection points, double x, double y)
		{
			IPoint pt = new PointClass();
			pt.PutCoords(x, y);
			points.AddPoints(1, ref pt);
		}

		private void CalcZCoords(List<Vector3> points)
		{
			if (_terrain != null)
			{
				foreach (Vector3 pt in points)
				{
					pt.z = _terrain.GetZ(pt.x, pt.y);
				}
			}
			else
			{
				foreach (Vector3 pt in points)
				{
					pt.z = 0;
				}
			}
		}
	}
}
