/*
 * Keeps a shape's edges in a List and also links them into a closed ring, so each Edge's Previous
 * and Next wrap from the last edge to the first. Edge reads its endpoints from the parent shape's
 * vertex list by index. It caches its 3D length until Recalc clears the cache.
 */
using System.Collections.Generic;
namespace ZalroFen.MxExtension
{
	public class Edge
	{
		private double _Length;
		public int AIndex;
		public int BIndex;

		public Shape ParentShape;

		public Edge Previous;
		public Edge Next;

		public bool TerrainEdge;

		public Edge(int aIndex, int bIndex, Shape parent)
		{
			TerrainEdge = false;
			// -1 marks the cached length as not yet computed; Length recomputes it while it is
			// negative.
			_Length = -1;
			AIndex = aIndex;
			BIndex = bIndex;
			ParentShape = parent;
		}

		public Vertex A
		{
			get
			{
				return ParentShape.Vertices[AIndex];
			}
		}

		public Vertex B
		{
			get
			{
				return ParentShape.Vertices[BIndex];
			}
		}

		public void Recalc()
		{
			_Length = -1;
		}

		public double Length
		{
			get
			{
				if (ParentShape != null)
				{
					if (_Length < 0)
					{
						_Length = B.pt.Subtract(A.pt).Length;
					}
					return _Length;
				}
				return 0;
			}
		}

		public double LengthXY
		{
			get
			{
				if (ParentShape != null)
				{
					return B.pt.Subtract(A.pt).LengthXY;
				}
				return 0;
			}
		}
	}

	public class EdgeList : List<Edge>
	{
		public EdgeList()
			: base()
		{

		}

		public EdgeList(EdgeList edges)
			: base(edges)
		{

		}

		public new void Add(Edge e)
		{
			Edge first;
			Edge last;

			if (this.Count > 0)
			{
				// Appending puts the new edge between the current last and first edges, which
				// keeps the ring closed.
				last = this[Count - 1];

				last.Next = e;
				e.Previous = last;

				first = this[0];

				first.Previous = e;
				e.Next = first;
			}
			else
			{
				e.Previous = e;
				e.Next = e;
			}

			base.Add(e);
		}

		public new void Insert(int index, Edge e)
		{
			Edge before;
			Edge after;

			if (this.Count > 0)
			{
				// Index 0 wraps its predecessor to the last edge, and an index equal to Count
				// wraps its successor to the first.
				before = this[index - 1 < 0 ? Count - 1 : index - 1];
				before.Next = e;
				e.Previous = before;

				after = this[index > Count - 1 ? 0 : index];
				after.Previous = e;
				e.Next = after;
			}
			else
			{
				e.Previous = e;
				e.Next = e;
			}

			base.Insert(index, e);
		}

		public new void RemoveAt(int index)
		{
			Edge e = this[index];
			// Neighbours are relinked past the edge before it leaves the list; the removed edge
			// keeps its own old links.
			e.Previous.Next = e.Next;
			e.Next.Previous = e.Previous;
			base.RemoveAt(index);
		}

		public new void Remove(Edge e)
		{
			e.Previous.Next = e.Next;
			e.Next.Previous = e.Previous;
			base.Remove(e);
		}
	}
}
