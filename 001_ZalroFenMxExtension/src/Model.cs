/*
 * Plain data for exported 3D models: a Model holds meshes and materials, and each mesh holds
 * vertices, triangles, submeshes and a transform of scale, position and rotation about Z.
 * Triangles store three positions in the mesh's Vertices list, and submeshes group face and point
 * indices under a material name. Nothing here checks those indices.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ZalroFen.MxExtension
{	
    public class ModelTransform
    {
        /// <summary>
        /// Scale factors
        /// </summary>
        public Vector3 Scale;
        /// <summary>
        /// Final translation
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// Rotation OOZ
        /// </summary>
        public double RotationZ;

        public ModelTransform()
        {
            // Unit scale and zero rotation, so an untouched transform leaves size and heading as
            // built.
            this.Scale = new Vector3(1.0, 1.0, 1.0);
            this.Position = new Vector3();
            this.RotationZ = 0.0;
        }
    }

    public class ModelFace
    {
        /// <summary>
        /// Positions in a vertex list, not vertices; Geometry.GetTriangles shifts them when it
        /// appends vertex lists.
        /// </summary>
        public int A;
        public int B;
        public int C;

        public ModelFace(int a, int b, int c)
        {
            A = a;
            B = b;
            C = c;
        }
    }

    public class ModelSubmesh
    {
        public List<int> Faces;
        public List<int> Points;
        public string Material;

        public ModelSubmesh()
        {
            Faces = new List<int>();
            Points = new List<int>();
            Material = "";
        }
    }

    public class ModelMesh
    {
        public string Name;
        public List<ModelSubmesh> Submeshes;
        public List<Vertex> Vertices;
        public List<ModelFace> Faces;
        public ModelTransform Transform;

        public ModelMesh(string name)
        {
            Name = name;
            Submeshes = new List<ModelSubmesh>();
            Vertices = new List<Vertex>();
            Faces = new List<ModelFace>();
            Transform = new ModelTransform();
        }
    }

    public class ModelMaterial
    {
        public string Name;
        public string File;
        public Color Ambient;
        public Color Specular;
        public Color Diffuse;

        public ModelMaterial(string name)
        {
            Name = name;
            File = "";
            // Colours default to opaque black (alpha 255, RGB 0), and File to an empty string.
            this.Ambient = Color.FromArgb(255, 0, 0, 0);
            this.Specular = Color.FromArgb(255, 0, 0, 0);
            this.Diffuse = Color.FromArgb(255, 0, 0, 0);
        }
    }

    public class Model
    {
        public string Units;
        public List<ModelMesh> Meshes;
        public List<ModelMaterial> Materials;

        public Model()
        {
            Units = "";
            Meshes = new List<ModelMesh>();
            Materials = new List<ModelMaterial>();
        }
    }
}
