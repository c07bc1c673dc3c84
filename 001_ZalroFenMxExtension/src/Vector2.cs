/*
 * Mutable 2D vector of doubles with an Empty flag that only the coordinate constructor and Set
 * clear and Clone copies. The arithmetic methods return new vectors, which are never empty. Equals
 * compares coordinates exactly and ignores Empty.
 */
using System;
using System.IO;

namespace ZalroFen.MxExtension
{
	public class Vector2
	{
		public double x;
		public double y;
		/// <summary>
		/// Only ToString reads this flag, so a default-constructed vector holds (0,0) but prints as
		/// Empty.
		/// </summary>
		public bool Empty = true;

		public Vector2()
		{
			x = 0;
			y = 0;
		}

		public Vector2 (double x, double y)
		{
			this.x = x;
			this.y = y;
			Empty = false;
		}

		public Vector2 Clone ()
		{
			Vector2 retval = new Vector2 (x, y);
			retval.Empty = Empty;
			return retval;
		}

		public void WriteAsFloat (BinaryWriter writer)
		{
			// Each coordinate is narrowed to single precision, so digits beyond float precision
			// are lost.
			writer.Write ((float)x);
			writer.Write ((float)y);
		}

		public bool Equals (Vector2 v)
		{
			return x == v.x && y == v.y;
		}

		public double CrossProduct (Vector2 v)
		{
			// Z component of the 3D cross product; it is positive when v turns counterclockwise
			// from this vector, e.g. (1,0) with (0,1) gives 1.
			return x * v.y - y * v.x;
		}

		public Vector2 Normalize ()
		{
			double length = Length;
			// A zero-length vector returns (0,0) instead of dividing by zero.
			if (length > 0)
			{
				return new Vector2 (x / length, y / length);
			}
			else
			{
				return new Vector2 (0, 0);
			}
		}

		public double Length { get { return Math.Sqrt (x * x + y * y); } }

		public double DotProduct (Vector2 v)
		{
			return x * v.x + y * v.y;
		}

		public Vector2 Multiply (double m)
		{
			return new Vector2 (x * m, y * m);
		}

		public Vector2 Add (Vector2 v)
		{
			return new Vector2 (x + v.x, y + v.y);
		}

		public Vector2 Subtract (Vector2 v)
		{
			return new Vector2 (x - v.x, y - v.y);
		}

		public double Angle (Vector2 v)
		{
			// The cosine is held between -1 and 1 so rounding cannot push Acos outside its range;
			// a zero-length vector gives NaN.
			return Math.Acos (Math.Max (Math.Min (DotProduct (v) / (Length * v.Length), 1), -1));
		}

		public bool Parallel (Vector2 v)
		{
			// Both directions are normalized, so parallel means equal or opposite unit vectors,
			// within GeomUtil.Epsilon.
			Vector2 a = Normalize ();
			Vector2 b = v.Normalize ();
			return a.Subtract (b).Length < GeomUtil.Epsilon || a.Add (b).Length < GeomUtil.Epsilon;
		}

		public void Set (double x, double y)
		{
			this.x = x;
			this.y = y;
			Empty = false;
		}

		public override string ToString ()
		{
			if (Empty)
			{
				return "Empty";
			}
			else
			{
				return string.Format ("{0}, {1}", x, y);
			}
		}
	}
}
