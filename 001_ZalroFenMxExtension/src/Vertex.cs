using System;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// significent access to each vertex to set normals and other information per vertex
	/// so to make it easier on the user the internal vertex classe is here.
	/// </summary>
	public class Vertex
	{
		public Vector3 pt;
		public Vector2 tx;

		/// <summary>
		/// The texture coordinate starts Empty unless one is given.
		/// </summary>
		public Vertex()
		{
			pt = new Vector3();
			tx = new Vector2();
		}

		public Vertex (Vector3 pt, Vector2 tx)
		{
			this.pt = pt;
			this.tx = tx;
		}

		public Vertex (Vector3 pt)
		{
			this.pt = pt;
			this.tx = new Vector2 ();
		}

		public Vertex (double x, double y, double z)
		{
			this.pt = new Vector3 (x, y, z);
			this.tx = new Vector2 ();
		}

		public Vertex Clone ()
		{
			return new Vertex (pt.Clone (), tx.Clone ());
		}

		public bool Equals (Vertex v)
		{
			// Both position and texture coordinate must match exactly.
			return v.pt.Equals (pt) && v.tx.Equals (tx);
		}

		public override string ToString()
		{
			return string.Format ("{0} - {1}", pt.ToString (), tx.ToString ());
		}
	}

}
