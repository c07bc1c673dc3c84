/*
 * Gives the parts of a triangulated terrain mesh their shape: nodes hold a point plus lists of the
 * edges and triangles that touch them. The constructors of TerrainEdge and TerrainTriangle add the
 * new object to each node they reference, so those lists fill as the mesh is built. Objects refer
 * to nodes both by index and by reference.
 */
namespace ZalroFen.MxExtension
{
    using System;
    using System.Collections.Generic;

    public class TerrainNode
    {
        public bool Fixed;
        public int Index;
        public System.Collections.Generic.List<TerrainTriangle> Triangles;
        public System.Collections.Generic.List<TerrainEdge> Edges;
        public Vector3 Point;

        public TerrainNode(Vector3 point)
        {
            this.Point = point;
            this.Triangles = new System.Collections.Generic.List<TerrainTriangle>();
            this.Edges = new System.Collections.Generic.List<TerrainEdge>();
            // Index is not set here, so it stays 0 until the caller assigns it.
            this.Fixed = false;
        }

        /// <summary>
        /// Matches the three indices in the exact order given, so the same corners listed in a
        /// rotated order are not found. Returns null when nothing matches.
        /// </summary>
        public TerrainTriangle GetTriangle(int a, int b, int c)
        {
            foreach (TerrainTriangle triangle in this.Triangles)
            {
                if (((triangle.NodeAIndex == a) && (triangle.NodeBIndex == b)) && (triangle.NodeCIndex == c))
                {
                    return triangle;
                }
            }
            return null;
        }

        public double x
        {
            get
            {
                return this.Point.x;
            }
            set
            {
                this.Point.x = value;
            }
        }

        public double y
        {
            get
            {
                return this.Point.y;
            }
            set
            {
                this.Point.y = value;
            }
        }

        public double z
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this.Point.z;
            }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                this.Point.z = value;
            }
        }
    }

    public class TerrainEdge
    {
        public int FromIndex;
        public int ToIndex;
        public TerrainNode FromNode;
        public TerrainNode ToNode;

		public TerrainEdge(int fromIndex, int toIndex, TerrainNode fromNode, TerrainNode toNode)
		{
			FromIndex = fromIndex;
			ToIndex = toIndex;
			FromNode = fromNode;
			ToNode = toNode;
			// Contains compares references, so the check stops the edge being listed twice on a
			// node only when both ends are that same node. A second edge object between the same
			// two nodes is still added.
			if (!(ToNode.Edges.Contains(this)))
				ToNode.Edges.Add(this);
			if (!(FromNode.Edges.Contains(this)))
				FromNode.Edges.Add(this);
		}



    }

    public class TerrainTriangle
    {
        public int NodeAIndex;
        public int NodeBIndex;
        public int NodeCIndex;
        public TerrainNode NodeA;
        public TerrainNode NodeB;
        public TerrainNode NodeC;

		public TerrainTriangle(int indexA, int indexB, int indexC, TerrainNode nodeA, TerrainNode nodeB,
        TerrainNode nodeC)
		{
			NodeAIndex = indexA;
			NodeBIndex = indexB;
			NodeCIndex = indexC;
			NodeA = nodeA;
			NodeB = nodeB;
			NodeC = nodeC;
			// The checks list the triangle only once on a node that fills more than one corner.
			if (!(NodeA.Triangles.Contains(this)))
				NodeA.Triangles.Add(this);
			if (!(NodeB.Triangles.Contains(this)))
				NodeB.Triangles.Add(this);
			if (!(NodeC.Triangles.Contains(this)))
				NodeC.Triangles.Add(this);
		}



    }
}
