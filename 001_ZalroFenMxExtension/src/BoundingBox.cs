/*
 * Tracks an axis-aligned 3D box as min and max Vector3 corners plus an empty flag. A box can be
 * built from coordinates, an ArcObjects envelope, two corners or another box. Include grows the
 * box one point at a time and Merge grows it by another box. GetIntersection yields the overlap,
 * and GetEnvelope converts back to an IEnvelope. The default and empty-envelope constructors leave
 * the corners unassigned until Set, Include or Merge assigns them, and the size, center,
 * containment and intersection members read the corners without checking the empty flag.
 */
using System;
using ESRI.ArcGIS.Geometry;
using System.Diagnostics;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// evaluation routines for the extremes on a point set and other 
	/// computes on that.
	/// </summary>
	public class BoundingBox
	{
		private Vector3 _max;
		private Vector3 _min;
		/// <summary>
		/// True until a corner pair is assigned; Equals and WithinEpsilon treat two empty boxes as
		/// equal whatever their corners hold.
		/// </summary>
		private bool _empty;

		public BoundingBox()
		{
			_empty = true;
		}

		public BoundingBox(double xmin, double ymin, double zmin, double xmax, double ymax, double zmax)
		{
			Set (xmin, ymin, zmin, xmax, ymax, zmax);
		}

		public BoundingBox (IEnvelope extent)
		{
			if (extent.IsEmpty)
			{
				_empty = true;
			}
			else
			{
				Set (extent.XMin, extent.YMin, extent.ZMin, extent.XMax, extent.YMax, extent.ZMax);
			}
		}

		/// <summary>
		/// Each axis is ordered on its own, so corners (5,0,2) and (1,3,2) give min (1,0,2) and max
		/// (5,3,2).
		/// </summary>
		public BoundingBox (Vector3 corner1, Vector3 corner2)
		{
			_min = new Vector3 (Math.Min (corner1.x, corner2.x), Math.Min (corner1.y, corner2.y), Math.Min (corner1.z, corner2.z));
			_max = new Vector3 (Math.Max (corner1.x, corner2.x), Math.Max (corner1.y, corner2.y), Math.Max (corner1.z, corner2.z));
			_empty = false;
		}

		public BoundingBox (BoundingBox b)
		{
			_min = b.Min.Clone ();
			_max = b.Max.Clone ();
			_empty = b.Empty;
		}

		public override string ToString()
		{
			if (_empty)
			{
				return "Empty";
			}
			else
			{
				return string.Format ("{0} - {1}", _min, _max);
			}
		}

		public bool Equals (BoundingBox box)
		{
			// When either box is empty the corners are not compared, and the result is true only
			// when both are empty.
			if (Empty || box.Empty)
			{
				return Empty == box.Empty;
			}

			return _min.Equals (box.Min) && _max.Equals (box.Max);
		}

		public bool WithinEpsilon (BoundingBox box)
		{
			if (Empty || box.Empty)
			{
				return Empty == box.Empty;
			}

			return _min.WithinEpsilon (box.Min) && _max.WithinEpsilon (box.Max);
		}

		public bool Empty { [DebuggerStepThrough] get { return _empty; } }



		public void Set (double xmin, double ymin, double zmin, double xmax, double ymax, double zmax)
		{
			_min = new Vector3 (xmin, ymin, zmin);
			_max = new Vector3 (xmax, ymax, zmax);
			_empty = false;
		}

		public void Include (Vector3 pt)
		{
			Include (pt.x, pt.y, pt.z);
		}

		/// <summary>
		/// The first point into an empty box becomes both corners, giving a zero-size box; each
		/// later point only widens an axis where it falls outside, e.g. box (0,0,0)-(2,2,2) with
		/// point (3,-1,1) becomes (0,-1,0)-(3,2,2).
		/// </summary>
		public void Include (double x, double y, double z)
		{
			if (_empty)
			{
				Set (x, y, z, x, y, z);
				return;
			}

			// The "|| double.IsNaN" is so this algorithm works on NaNs
			// Otherwise the empty bounds have NaN values and nothing ever
			//	gets into them.
			if (_max.x < x || double.IsNaN (_max.x))
			{
				_max.x = x;
			}
			if (_max.y < y || double.IsNaN (_max.y))
			{
				_max.y = y;
			}
			if (_max.z < z || double.IsNaN (_max.z))
			{
				_max.z = z;
			}

			if (_min.x > x || double.IsNaN (_min.x))
			{
				_min.x = x;
			}
			if (_min.y > y || double.IsNaN (_min.y))
			{
				_min.y = y;
			}
			if (_min.z > z || double.IsNaN (_min.z))
			{
				_min.z = z;
			}
		}

		public BoundingBox GetIntersection (BoundingBox b)
		{
			double xmin = Math.Max (_min.x, b.Min.x);
			double xmax = Math.Min (_max.x, b.Max.x);
			double ymin = Math.Max (_min.y, b.Min.y);
			double ymax = Math.Min (_max.y, b.Max.y);
			double zmin = Math.Max (_min.z, b.Min.z);
			double zmax = Math.Min (_max.z, b.Max.z);
			// Touching edges on x or y (min equal to max) count as no overlap, but equal z limits
			// are kept, so two flat boxes at the same height still intersect; e.g. x ranges 0-4
			// and 2-6 overlap as 2-4.
			if (xmin >= xmax || ymin >= ymax || zmin > zmax)
			{
				return new BoundingBox ();
			}
			else
			{
				return new BoundingBox (xmin, ymin, zmin, xmax, ymax, zmax);
			}
		}

		/// <summary>
		/// Resizes to include the passed box in it
		/// </summary>
		public void Merge (BoundingBox box)
		{
			// An empty argument adds nothing; merging into an empty box takes clones of the other
			// box's corners, otherwise both of its corners are fed through Include.
			if (box.Empty)
			{
				return;
			}

			if (_empty)
			{
				_max = box.Max.Clone ();
				_min = box.Min.Clone ();
				_empty = false;
			}
			else
			{
				Include (box.Max);
				Include (box.Min);
			}
		}

		public Vector3 Max { [DebuggerStepThrough] get { return _max; } }
		
		public Vector3 Min { [DebuggerStepThrough] get { return _min; } }

		/// <summary>
		/// Sizes are max minus min per axis, so a box built from a single Include has size 0 on
		/// every axis.
		/// </summary>
		public double XSize { get { return _max.x - _min.x; } }

		public double YSize { get { return _max.y - _min.y; } }

		public double ZSize { get { return _max.z - _min.z; } }

		/// <summary>
		/// Midpoint of each axis, e.g. x from 1 to 5 gives 3.
		/// </summary>
		public Vector3 Center { get { return new Vector3 ((_max.x + _min.x) / 2, (_max.y + _min.y) / 2, (_max.z + _min.z) / 2); } }

		/// <summary>
		/// Checks only x and y, with edges counted as inside; z is ignored.
		/// </summary>
		public bool Contains (double x, double y)
		{
			return x >= _min.x && x <= _max.x && y >= _min.y && y <= _max.y;
		}

		public IEnvelope GetEnvelope ()
		{
			// PutCoords sets only the XY extent, so the Z limits are assigned separately
			// afterward.
			IEnvelope env = new EnvelopeClass ();
			env.PutCoords (_min.x, _min.y, _max.x, _max.y);
			env.ZMin = _min.z;
			env.ZMax = _max.z;
			return env;
		}
	}

}
