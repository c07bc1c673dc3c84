/*
 * Describes a polygon for triangulation as lists of vertex indexes, outer and interior, along with
 * a winding order, a normal axis and a convexity flag. The constructors default to clockwise order
 * and the Z normal.
 */
using System.Collections.Generic;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// Polygon for Triangulation
	/// </summary>
	public class Polygon
	{
		public List<int> Points;
		public List<int> InteriorPoints;
		public VertexOrder Order;
		public Axis Normal;
		public bool KnownConvex;

		public Polygon ()
			: this (VertexOrder.Clockwise, Axis.Z)
		{
		}

		public Polygon (VertexOrder order)
			: this (order, Axis.Z)
		{
		}

		public Polygon (Axis normal)
			: this (VertexOrder.Clockwise, normal)
		{
		}

		public Polygon (VertexOrder order, Axis normal)
		{
			Points = new List<int> ();
			InteriorPoints = new List<int> ();
			Order = order;
			Normal = normal;
		}

		/// <summary>
		/// Adds count consecutive indexes starting at start, e.g. start 4 and count 3 add 4, 5 and
		/// 6; a zero or negative count adds none.
		/// </summary>
		public void AddPointRange (int start, int count)
		{
			for (int i = start, end = start + count; i < end; i++)
			{
				Points.Add (i);
			}
		}

		public void AddInteriorPointRange (int start, int count)
		{
			for (int i = start, end = start + count; i < end; i++)
			{
				InteriorPoints.Add (i);
			}
		}
	}

}
