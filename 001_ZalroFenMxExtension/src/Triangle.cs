using System;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// The index fields default to zero when the triangle is built without indexes.
	/// </summary>
	public class Triangle
	{
		public Vector3 a;
		public Vector3 b;
		public Vector3 c;
		public int ai;
		public int bi;
		public int ci;

		public double SmallestAngle;

		// Inner Edge information is for convex polygon triangulation
		public int InnerEdgeCount;
		public Edge InnerEdge1;
		public Edge InnerEdge2;

		// Outside Edge information is for convex polygon triangulation
		public Edge OuterEdge1;
		public Edge OuterEdge2;

		private Vector3 min;
		private Vector3 max;

		public Triangle (Vector3 a, Vector3 b, Vector3 c)
		{
			Set (a, b, c);
		}

		public Triangle (Vector3 a, Vector3 b, Vector3 c, int ai, int bi, int ci)
		{
			Set (a, b, c, ai, bi, ci);
		}

		public void Set (Vector3 a, Vector3 b, Vector3 c)
		{
			Set (a, b, c, 0, 0, 0);
		}

		public void Set (Vector3 a, Vector3 b, Vector3 c, int ai, int bi, int ci)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.ai = ai;
			this.bi = bi;
			this.ci = ci;
			// The cached extent allows quick rejection in the containment tests; it is refreshed
			// only through Set.
			min = new Vector3 (Math.Min (Math.Min (a.x, b.x), c.x), Math.Min (Math.Min (a.y, b.y), c.y), Math.Min (Math.Min (a.z, b.z), c.z)); 
			max = new Vector3 (Math.Max (Math.Max (a.x, b.x), c.x), Math.Max (Math.Max (a.y, b.y), c.y), Math.Max (Math.Max (a.z, b.z), c.z)); 
		}

		/// <summary>
		/// Determines if this is an XY plane triangle
		/// </summary>
		public bool XYPlane
		{
			// Exact equality, so nearly flat triangles do not count.
			get { return a.z == b.z && a.z == c.z; }
		}

		/// <summary>
		/// Determines if this is an XZ plane triangle
		/// </summary>
		public bool XZPlane
		{
			get { return a.y == b.y && a.y == c.y; }
		}

		/// <summary>
		/// Determines if this is an YZ plane triangle
		/// </summary>
		public bool YZPlane
		{
			get { return a.x == b.x && a.x == c.x; }
		}

		/// <summary>
		/// Checks if the passed point is contained within our triangle or not
		/// </summary>
		/// <param name="pt">The point to check</param>
		/// <param name="normal">The normal axis; the check is done in the plane of the other two axes</param>
		/// <returns>True if the point lies inside the triangle</returns>
		public bool Contains (Vector3 pt, Axis normal)
		{
			// The normal axis is dropped and the test runs in the plane of the other two; any
			// other value returns false.
			switch (normal)
			{
				case Axis.X:
					return ContainsYZ (pt);
				case Axis.Y:
					return ContainsXZ (pt);
				case Axis.Z:
					return ContainsXY (pt);
			}

			return false;
		}

		/// <summary>
		/// Checks if the passed point is contained within the Triangle using only the X and Y axises
		/// </summary>
		public bool ContainsXY (Vector3 pt)
		{
			// Regular bounds check first, if this fails there is no need to check anything else
			if (pt.EqualsXY (a) || pt.EqualsXY (b) || pt.EqualsXY (c))
			{
				return false;
			}

			if (pt.x > max.x || pt.y > max.y || pt.x < min.x || pt.y < min.y)
			{
				return false;
			}

			// Another way to check if the point is inside a triangle is:
			// Assuming points are clockwise
			return
				SameSideXY (a, b, pt, c) &&
				SameSideXY (a, c, pt, b) &&
				SameSideXY (b, c, pt, a);
		}

		/// <summary>
		/// Checks if the passed point is contained within the Triangle using only the X and Z axises
		/// </summary>
		public bool ContainsXZ (Vector3 pt)
		{
			// Regular bounds check first, if this fails there is no need to check anything else
			if (pt.EqualsXZ (a) || pt.EqualsXZ (b) || pt.EqualsXZ (c))
			{
				return false;
			}

			if (pt.x > max.x || pt.z > max.z || pt.x < min.x || pt.z < min.z)
			{
				return false;
			}

			// Another way to check if the point is inside a triangle is:
			// Assuming points are clockwise
			return
				SameSideXZ (a, b, pt, c) &&
				SameSideXZ (a, c, pt, b) &&
				SameSideXZ (b, c, pt, a);
		}

		/// <summary>
		/// Checks if the passed point is contained within the Triangle using only the Y and Z axises
		/// </summary>
		public bool ContainsYZ (Vector3 pt)
		{
			// Regular bounds check first, if this fails there is no need to check anything else
			if (pt.EqualsYZ (a) || pt.EqualsYZ (b) || pt.EqualsYZ (c))
			{
				return false;
			}

			if (pt.y > max.y || pt.z > max.z || pt.y < min.y || pt.z < min.z)
			{
				return false;
			}

			// Another way to check if the point is inside a triangle is:
			// Assuming points are clockwise
			return
				SameSideYZ (a, b, pt, c) &&
				SameSideYZ (a, c, pt, b) &&
				SameSideYZ (b, c, pt, a);
		}

		/// <summary>
		/// Zero products count as the same side, so points on the line a-b pass.
		/// </summary>
		private bool SameSideXY (Vector3 a, Vector3 b, Vector3 p1, Vector3 p2)
		{
			Vector3 temp = b.Subtract(a);
			return temp.CrossProductZ( p1.Subtract (a)) * temp.CrossProductZ( p2.Subtract (a)) >= 0;
		}

		private bool SameSideXZ (Vector3 a, Vector3 b, Vector3 p1, Vector3 p2)
		{
			Vector3 temp = b.Subtract(a);
			return temp.CrossProductY( p1.Subtract (a)) * temp.CrossProductY( p2.Subtract (a)) >= 0;
		}

		private bool SameSideYZ (Vector3 a, Vector3 b, Vector3 p1, Vector3 p2)
		{
			Vector3 temp = b.Subtract (a);
			return temp.CrossProductX (p1.Subtract (a)) * temp.CrossProductX (p2.Subtract (a)) >= 0;
		}
	}

}
