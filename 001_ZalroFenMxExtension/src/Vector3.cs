/*
 * Double-precision 3D vector with public mutable fields, used both as a point and as a direction.
 * Add, Subtract, Multiply, Normalize and CrossProduct build new instances, while Offset and Set
 * change this one in place, so every holder of the same reference sees the change. Comparisons
 * range from exact equality, through per-axis GeomUtil.FloatsEqual, to distance tests against
 * GeomUtil.Epsilon.
 */
using System;
using System.IO;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// Point or direction in 3D; Add, Subtract, Multiply and Normalize return new vectors.
	/// </summary>
	public class Vector3
	{
		public double x;
		public double y;
		public double z;

		public Vector3 ()
		{
			x = 0;
			y = 0;
			z = 0;
		}

		public Vector3 (double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3 Clone ()
		{
			return new Vector3 (x, y, z);
		}

		/// <summary>
		/// Writes 12 bytes, x then y then z, each narrowed to a single-precision float, so any
		/// precision beyond a float is lost.
		/// </summary>
		public void WriteAsFloat (BinaryWriter writer)
		{
			writer.Write ((float)x);
			writer.Write ((float)y);
			writer.Write ((float)z);
		}

		/// <summary>
		/// This overload does not override object.Equals, so hash-based collections still compare
		/// references.
		/// </summary>
		public bool Equals (Vector3 v)
		{
			// Exact comparison with no tolerance.
			return x == v.x && y == v.y && z == v.z;
		}

		/// <summary>
		/// Each of these three ignores the remaining axis; for example, EqualsXY treats (1, 2, 5)
		/// and (1, 2, 9) as equal.
		/// </summary>
		public bool EqualsXY (Vector3 v)
		{
			return GeomUtil.FloatsEqual (x, v.x) && GeomUtil.FloatsEqual (y, v.y);
		}

		public bool EqualsXZ (Vector3 v)
		{
			return GeomUtil.FloatsEqual (x, v.x) && GeomUtil.FloatsEqual (z, v.z);
		}

		public bool EqualsYZ (Vector3 v)
		{
			return GeomUtil.FloatsEqual (y, v.y) && GeomUtil.FloatsEqual (z, v.z);
		}

		/// <summary>
		/// True when the XY distance is below GeomUtil.Epsilon; z is ignored.
		/// </summary>
		public bool CloseXY (Vector3 v)
		{
			return Subtract (v).LengthXY < GeomUtil.Epsilon;
		}

		/// <summary>
		/// Tests each axis separately, so it accepts a cube rather than a sphere: differences of
		/// 0.9 Epsilon on all three axes give a distance near 1.56 Epsilon, yet still pass.
		/// </summary>
		public bool WithinEpsilon (Vector3 v)
		{
			return Math.Abs (x - v.x) < GeomUtil.Epsilon && Math.Abs (y - v.y) < GeomUtil.Epsilon && Math.Abs (z - v.z) < GeomUtil.Epsilon;
		}

		/// <summary>
		/// Right-handed: (1, 0, 0) crossed with (0, 1, 0) gives (0, 0, 1), since CrossProductZ is
		/// 1*1 - 0*0.
		/// </summary>
		public Vector3 CrossProduct (Vector3 v)
		{
			return new Vector3 (CrossProductX (v), CrossProductY (v), CrossProductZ (v));
		}

		public double CrossProductX (Vector3 v)
		{
			return y * v.z - z * v.y;
		}

		public double CrossProductY (Vector3 v)
		{
			return z * v.x - x * v.z;
		}

		public double CrossProductZ (Vector3 v)
		{
			return x * v.y - y * v.x;
		}

		/// <summary>
		/// A zero-length vector returns (0, 0, 0) instead of dividing by zero; (3, 4, 0) has length
		/// 5 and becomes (0.6, 0.8, 0).
		/// </summary>
		public Vector3 Normalize ()
		{
			double length = Length;
			if (length > 0)
			{
				return new Vector3 (x / length, y / length, z / length);
			}
			else
			{
				return new Vector3 (0, 0, 0);
			}
		}

		public double Length { get { return Math.Sqrt (x * x + y * y + z * z); } }

		public double LengthXY { get { return Math.Sqrt (x * x + y * y); } }

		public double DotProduct (Vector3 v)
		{
			return x * v.x + y * v.y + z * v.z;
		}

		/// <summary>
		/// The fraction of v that this vector's projection onto v covers: 1 is the full length of v.
		/// </summary>
		public double GetProjectionMagnitude (Vector3 v)
		{
			// For this = (2, 1, 0) and v = (4, 0, 0), this gives 8 / 16 = 0.5; a zero v gives 0 /
			// 0, which is NaN.
			return DotProduct (v) / v.DotProduct (v);
		}

		public double SquaredDistance (Vector3 v)
		{
			double dx = x - v.x, dy = y - v.y, dz = z - v.z;
			return dx * dx + dy * dy + dz * dz;
		}

		public double Distance (Vector3 v)
		{
			return Math.Sqrt (SquaredDistance (v));
		}

		public Vector3 Multiply (double m)
		{
			return new Vector3 (x * m, y * m, z * m);
		}

		public Vector3 Add (Vector3 v)
		{
			return new Vector3 (x + v.x, y + v.y, z + v.z);
		}

		public Vector3 Subtract (Vector3 v)
		{
			return new Vector3 (x - v.x, y - v.y, z - v.z);
		}

		/// <summary>
		/// A zero-length vector makes the quotient NaN, which Math.Min and Math.Max pass through,
		/// so the result is NaN.
		/// </summary>
		public double Angle (Vector3 v)
		{
			// The cosine is held between -1 and 1 as in Vector2.Angle; the result is in radians.
			return Math.Acos (Math.Max (Math.Min (DotProduct (v) / (Length * v.Length), 1), -1));
		}

		public void Offset (double dx, double dy, double dz)
		{
			x += dx;
			y += dy;
			z += dz;
		}

		public void Set (Vector3 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}

		public void Set (double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Numbers are formatted with the current culture, so the decimal separator may be a comma.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("{0}, {1}, {2}", x, y, z);
		}
	}
}
