/*
 * Collects vertices for one material and turns them into triangle lists. Outlines arrive either as
 * Polygons, index lists into the shared Points built by AddPolygon, or as Shapes carrying their
 * own vertices; GetTriangles triangulates Shapes when there are any and otherwise Polygons.
 * OffsetPoints and Project change Points and every shape's vertices in place.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// Holds geometry that is to be merged together into models.
	/// </summary>
	public class Geometry
	{
		/// <summary>
		/// Points.
		/// </summary>
        public List<Vertex> Points;
		/// <summary>
		/// Polygon holding shape.
		/// </summary>
        public List<Polygon> Polygons;
		/// <summary>
		/// Triangles.
		/// </summary>
        public List<ModelFace> Faces;
		/// <summary>
		/// Material to use in building models.
		/// </summary>
        public ExportMaterial Material;
		/// <summary>
		/// Multipatch.
		/// </summary>
        public List<Shape> Shapes;
		/// <summary>
		/// Use face filtering to prevent holes from forming in the model.
		/// </summary>
        public bool Conform;

		public Geometry()
		{
			Points = new List<Vertex>();
			Polygons = new List<Polygon>();
			Faces = new List<ModelFace>();
			Shapes = new List<Shape>();
			Material = null;
			Conform = false;
		}

		/// <summary>
		/// Indices start at the current point count: with 10 points stored, four more get 10 to 13.
		/// They are stored as ushort, so they hold only while Points has at most 65536 entries.
		/// </summary>
		public Polygon AddPolygon(List<Vertex> points, VertexOrder order)
		{
			int i;
			int newstart;
			Polygon p = new Polygon();
			newstart = Points.Count;
			for (i = 0; i < points.Count; i++)
			{
				p.Points.Add((ushort)(i + newstart));
			}
			Points.AddRange(points);
			if (Polygons == null)
				Polygons = new List<Polygon>();
			Polygons.Add(p);
			p.Order = order;
			return p;
		}

		public void OffsetPoints(double dx, double dy, double dz)
		{
			foreach (Vertex pp in Points)
			{
				pp.pt.Offset(dx, dy, dz);
			}
			foreach (Shape p in Shapes)
			{
				foreach (Vertex pp in p.Vertices)
				{
					pp.pt.Offset(dx, dy, dz);
				}
			}
		}

		public void GetTriangles(out List<Vertex> points, out List<ModelFace> faces)
		{
			PolygonTriangleGenerator triGen = new PolygonTriangleGenerator();			
			
			// Points and Faces are copied, so appending triangles does not grow this object's
			// lists.
			points = new List<Vertex>(Points);
			faces = new List<ModelFace>(Faces);			
			List<ModelFace> faces2;
			ushort n;

			if (Shapes != null && Shapes.Count > 0)
			{
				foreach (Shape p in Shapes)
				{
					// Each shape's triangles index its own vertices from 0, so they are shifted by
					// the count before the append: with 5 points present, face (0, 1, 2) becomes
					// (5, 6, 7).
					n = (ushort)points.Count;
					points.AddRange(p.Vertices);
					triGen.Triangulate(p, Conform, out faces2);
					foreach (ModelFace f in faces2)
					{
						f.A += n;
						f.B += n;
						f.C += n;
					}
					faces.AddRange(faces2);
				}
			}
			else if (Polygons != null && Polygons.Count > 0)
			{
				foreach (Polygon p in Polygons)
				{
					// The temporary shape shares Points, whose order matches the front of the
					// copied list, so no shift is needed; faces are kept only when Triangulate
					// reports success.
					Shape s = new Shape();
					s.Vertices = Points;
					s.SetFromPolygon(p);
					if (triGen.Triangulate(s, Conform, out faces2))
						faces.AddRange(faces2);
				}
			}	
		}

		public void Project(Projection proj)
		{
			foreach (Vertex p in Points)
			{
				proj.Project(p.pt);
			}
			foreach (Shape p in Shapes)
			{
				p.Project(proj);
			}
		}
	}
}
