/*
 * Builds a COLLADA 1.4.1 XML document from a Model and writes it to a stream. Export creates a new
 * XmlDocument in _doc and appends the asset, image, material, effect, geometry, node and
 * visual-scene libraries, then the scene, in that order. Every helper creates its elements through
 * _doc, so the helpers only work while Export is running. Elements point at each other with "#id"
 * URLs built by the ID methods, which add fixed suffixes to mesh and material names. When a point
 * is passed, each geometry's position source holds that one point instead of the mesh's vertices.
 */
using System.Xml;
using System.Collections.Generic;
using System;
using System.Text;
using System.Drawing;
using System.IO;
using ESRI.ArcGIS.Geometry;
using System.Globalization;

namespace ZalroFen.MxExtension
{
    public class DaeExporter
    {
        /// <summary>
        /// Replaced on every Export call; all helpers build their elements from it, so elements
        /// made during one call belong to that call's document only.
        /// </summary>
        private XmlDocument _doc;

        /// <summary>
        /// point may be null; when it is set, CreateGeometry writes only its X, Y and Z as the
        /// position data of every mesh.
        /// </summary>
        public void Export(Model model, Stream stream, IPoint point)
        {
            _doc = new XmlDocument();

            XmlElement collada = _doc.CreateElement("COLLADA");
            collada.SetAttribute("xmlns", "http://www.collada.org/2005/11/COLLADASchema");
            collada.SetAttribute("version", "1.4.1");
            _doc.AppendChild(collada);

            // Children are written in the order they are appended, so asset comes first and scene
            // last in the saved file.
            collada.AppendChild(CreateAsset(model));
            collada.AppendChild(CreateLibraryImages(model));
            collada.AppendChild(CreateLibraryMaterials(model));
            collada.AppendChild(CreateLibraryEffects(model));
            collada.AppendChild(CreateLibraryGeometries(model, point));
            collada.AppendChild(CreateLibraryNodes(model));
            collada.AppendChild(CreateLibraryVisualScenes(model));
            collada.AppendChild(CreateScene());

            // Nothing is written to the stream until the whole tree has been built.
            _doc.Save(stream);
        }

        private XmlElement CreateAsset(Model model)
        {
            XmlElement asset = _doc.CreateElement("asset");

            double metersPerUnit = 1.0;
            string unitName = "meters";

            // Units must not be null, because ToLower is called on it directly. Comparison ignores
            // case: "Feet" selects 0.3048, and any unlisted unit keeps the meters defaults of 1.0.
            switch (model.Units.ToLower())
            {
                case "meters":
                    metersPerUnit = 1.0;
                    unitName = "meters";
                    break;
                case "feet":
                    metersPerUnit = 0.3048;
                    unitName = "feet";
                    break;
                default:
                    break;
            }

            // The meter factor is written with four decimals in invariant culture, so meters gives
            // "1.0000" and feet gives "0.3048".
            asset.AppendChild(CreateElement("unit", "", "name", unitName, "meter", metersPerUnit.ToString("0.0000", CultureInfo.InvariantCulture)));
            asset.AppendChild(CreateElement("up_axis", "Z_UP"));

            return asset;
        }

        private XmlElement CreateLibraryImages(Model model)
        {
            XmlElement library = _doc.CreateElement("library_images");

            foreach (ModelMaterial material in model.Materials)
            {
                // A material without a File gets no image here. CreateLibraryEffects and
                // CreateTechnique test the same condition, so the image, surface, sampler and
                // texture diffuse are always emitted together or not at all.
                if (String.IsNullOrEmpty(material.File)) continue;

                // The image id is the material name plus "-image", the value that CreateSurface's
                // init_from refers to.
                string imageName = GetImageID(material.Name);

                XmlElement image = CreateElement("image", "", "id", imageName, "name", imageName);
                image.AppendChild(CreateElement("init_from", material.File));

                library.AppendChild(image);
            }

            return library;
        }

        private XmlElement CreateLibraryMaterials(Model model)
        {
            XmlElement library = _doc.CreateElement("library_materials");

            foreach (ModelMaterial material in model.Materials)
            {
                string materialName = material.Name;
                string effectName = GetEffectID(material.Name);

                // The material id is the bare material name, and its instance_effect points at the
                // matching "-effect" id built in CreateLibraryEffects.
                XmlElement materialEl = CreateElement("material", "", "id", materialName, "name", materialName);
                materialEl.AppendChild(CreateElement("instance_effect", "", "url", "#" + effectName));

                library.AppendChild(materialEl);
            }

            return library;
        }

        private XmlElement CreateLibraryEffects(Model model)
        {
            XmlElement library = CreateElement("library_effects");

            foreach (ModelMaterial material in model.Materials)
            {
                string effectID = GetEffectID(material.Name);

                XmlElement  effect = CreateElement("effect", "", "id", effectID, "name", effectID);
                XmlElement profile = CreateElement("profile_COMMON");

                effect.AppendChild(profile);

                if (!String.IsNullOrEmpty(material.File))
                {
                    // The surface and sampler newparams are placed before the technique, and the
                    // textured diffuse in CreateTechnique refers to the sampler by its sid.
                    profile.AppendChild(CreateSurface(material.Name));
                    profile.AppendChild(CreateSampler(material.Name));
                }

                profile.AppendChild(CreateTechnique(material));

                library.AppendChild(effect);
            }

            return library;
        }

        private XmlElement CreateLibraryGeometries(Model model, IPoint point)
        {
            XmlElement library = CreateElement("library_geometries");

            // Each mesh yields one geometry with the id mesh name plus "-geometry", which
            // CreateNode instances.
            foreach (ModelMesh mesh in model.Meshes)
            {
                library.AppendChild(CreateGeometry(mesh, point));
            }

            return library;
        }

        private XmlElement CreateLibraryNodes(Model model)
        {
            XmlElement library = CreateElement("library_nodes");

            // Each mesh yields one library node whose id is the mesh name. The visual scene
            // instances it through "#" plus that name, so duplicate mesh names would give
            // duplicate ids.
            foreach (ModelMesh mesh in model.Meshes)
            {
                library.AppendChild(CreateNode(mesh));
            }

            return library;
        }

        private XmlElement CreateLibraryVisualScenes(Model model)
        {
            XmlElement library = CreateElement("library_visual_scenes");

            // "S3DScene" must match the URL used in CreateScene.
            XmlElement visualScene = CreateElement("visual_scene", "", "id", "S3DScene", "name", "S3DScene");
            library.AppendChild(visualScene);

            XmlElement node1 = CreateElement("node", "", "id", "Model", "name", "Model");
            visualScene.AppendChild(node1);

            // Counts meshes so each visual node gets a distinct id: node0, node1 and so on, in
            // mesh order.
            int i = 0;

            foreach (ModelMesh mesh in model.Meshes)
            {
                string visualNodeName = String.Format("node{0}", i);

                XmlElement node2 = CreateElement("node", "", "id", visualNodeName, "name", visualNodeName);
                // The matrix is appended before instance_node, so the node's transform precedes
                // the content it places.
                node2.AppendChild(CreateMatrix(mesh.Transform));
                node2.AppendChild(CreateElement("instance_node", "", "url", "#" + mesh.Name));

                node1.AppendChild(node2);

                i++;
            }

            return library;
        }

        private XmlElement CreateScene()
        {
            XmlElement sceneEl = CreateElement("scene");
            sceneEl.AppendChild(CreateElement("instance_visual_scene", "", "url", "#S3DScene"));
            return sceneEl;
        }

        private XmlElement CreateMatrix(ModelTransform transform)
        {
            // RotationZ is given in degrees and converted to radians here: 90 becomes π/2.
            Matrix m = Matrix.Translation(transform.Position) * Matrix.Scaling(transform.Scale) * Matrix.RotationZ(transform.RotationZ * Math.PI / 180.0);

            XmlElement element;

            StringBuilder matrix = new StringBuilder();

            // GetRow and the Vector4 indexer are used with indices 1 to 4. Each row becomes one
            // line of four invariant-culture numbers, giving the 16 values that COLLADA reads in
            // row-major order.
            for (int row = 1; row < 5; row++)
            {
                Vector4 rowData = m.GetRow(row);
                matrix.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2} {3}\n", rowData[1], rowData[2], rowData[3], rowData[4]);
            }

            element = CreateElement("matrix", matrix.ToString());

            return element;
        }

        private XmlElement CreateNode(ModelMesh mesh)
        {
            XmlElement node = CreateElement("node", "", "id", mesh.Name, "name", mesh.Name);
            node.AppendChild(CreateElement("instance_geometry", "", "url", "#" + GetGeometryID(mesh.Name)));
            return node;
        }

        private XmlElement CreateGeometry(ModelMesh mesh, IPoint point)
        {
            XmlElement geometry;

            string geometryID = GetGeometryID(mesh.Name);

            geometry = CreateElement("geometry", "", "id", geometryID, "name", geometryID);

            XmlElement meshEl = CreateElement("mesh");
            geometry.AppendChild(meshEl);

            List<double> vertices = new List<double>();
            List<double> texCoords = new List<double>();            

            // Without a point, every vertex adds three position values and two texture values, so
            // both lists keep one entry per vertex. With a point, there is a single position and a
            // (0, 0) texture coordinate.
            if (point == null)
            {
                foreach (Vertex vertex in mesh.Vertices)
                {
                    vertices.Add(vertex.pt.x);
                    vertices.Add(vertex.pt.y);
                    vertices.Add(vertex.pt.z);

                    texCoords.Add(vertex.tx.x);
                    texCoords.Add(vertex.tx.y);
                }
            } 
            else            
            {
                vertices.Add(point.X);
                vertices.Add(point.Y);
                vertices.Add(point.Z);

                texCoords.Add(0);
                texCoords.Add(0);
            }

            string positionID = GetPositionID(mesh.Name);
            // Positions use stride 3 and UVs use stride 2, which CreateFloatSource turns into
            // X/Y/Z and S/T params.
            meshEl.AppendChild(CreateFloatSource(positionID, vertices, 3));

            string uvID = GetUVID(mesh.Name);
            meshEl.AppendChild(CreateFloatSource(uvID, texCoords, 2));

            // Declare a vertex
            string vertexID = GetVertexID(mesh.Name);
            // The vertices element wraps the position source. Points and triangles reach positions
            // only through this id, using the VERTEX semantic.
            XmlElement vertices2 = CreateElement("vertices", "", "id", vertexID);

            // Declare a position input and hook it up to a position source
            XmlElement positionIn = CreateElement("input", "", "semantic", "POSITION", "source", "#" + positionID);
            vertices2.AppendChild(positionIn);
            meshEl.AppendChild(vertices2);

            // A submesh with no faces is written as a points primitive from its Points list;
            // otherwise it is written as triangles.
            foreach (ModelSubmesh submesh in mesh.Submeshes)
            {
                if (submesh.Faces.Count == 0)
                {
                    meshEl.AppendChild(CreatePoints(mesh, submesh));
                }
                else
                {
                    meshEl.AppendChild(CreateTriangles(mesh, submesh));
                }
            }

            return geometry;
        }

        private XmlElement CreatePoints(ModelMesh mesh, ModelSubmesh submesh)
        {
            // count is the number of point indices. Each index is written followed by a space,
            // with a single VERTEX input, so there is one index per point.
            XmlElement triangles = CreateElement("points", "", "material", submesh.Material, "count", submesh.Points.Count.ToString());

            // Point must contain an input tag with a semantic equal to VERTEX and a source equal to the vertex id.
            triangles.AppendChild(CreateElement("input", "", "semantic", "VERTEX", "source", "#" + GetVertexID(mesh.Name), "offset", "0"));

            StringBuilder pointIndices = new StringBuilder();

            foreach (int pointIndex in submesh.Points)
            {
                pointIndices.AppendFormat("{0} ", pointIndex);
            }

            triangles.AppendChild(CreateElement("p", pointIndices.ToString()));

            return triangles;
        }

        private XmlElement CreateTriangles(ModelMesh mesh, ModelSubmesh submesh)
        {
            XmlElement triangles = CreateElement("triangles", "", "material", submesh.Material, "count", submesh.Faces.Count.ToString());

            // Triangles must contain an input tag with a semantic equal to VERTEX and a source equal to the vertex id. 
            // It may also contain inputs for a uv or color source.
            triangles.AppendChild(CreateElement("input", "", "semantic", "VERTEX", "source", "#" + GetVertexID(mesh.Name), "offset", "0"));
            // With VERTEX at offset 0 and TEXCOORD at offset 1, every corner in p takes two
            // indices: a position index and a UV index.
            triangles.AppendChild(CreateElement("input", "", "semantic", "TEXCOORD", "source", "#" + GetUVID(mesh.Name), "offset", "1", "set", "0"));

            StringBuilder points = new StringBuilder();

            foreach (int faceIndex in submesh.Faces)
            {
                // Submesh Faces holds indices into mesh.Faces, not the faces themselves.
                ModelFace modelFace = mesh.Faces[faceIndex];

                // Position and UV lists are built in parallel by vertex, so the same index serves
                // both inputs. A face (4, 5, 6) is written as "4 4 5 5 6 6 ".
                points.AppendFormat("{0} {0} {1} {1} {2} {2} ", modelFace.A, modelFace.B, modelFace.C);
            }

            triangles.AppendChild(CreateElement("p", points.ToString()));

            return triangles;
        }

        private XmlElement CreateFloatSource(string id, List<double> values, int stride)
        {
            string floatArrayName = id + "-array";

            // Define the actual raw float array
            XmlElement floatArray = CreateFloatArray(floatArrayName, values);

            // Reference the array in its source
            XmlElement sourceEl = CreateElement("source", "", "id", id);
            sourceEl.AppendChild(floatArray);

            // Define the technique_common tag and its associated accessor
            XmlElement techniqueCommon = CreateElement("technique_common");
            // The accessor count is the number of tuples, found by integer division: 9 values at
            // stride 3 give count 3, and 4 values at stride 2 give count 2.
            XmlElement accessor = CreateElement("accessor", "", "source", "#" + floatArrayName, "count", (values.Count / stride).ToString(), "stride", stride.ToString());
            
            // The accessor must define XYZ params for a vertex and ST params for uv.
            if (stride == 3)
            {
                accessor.AppendChild(CreateElement("param", "", "name", "X", "type", "float"));
                accessor.AppendChild(CreateElement("param", "", "name", "Y", "type", "float"));
                accessor.AppendChild(CreateElement("param", "", "name", "Z", "type", "float"));
            }
            else if (stride == 2)
            {
                accessor.AppendChild(CreateElement("param", "", "name", "S", "type", "float"));
                accessor.AppendChild(CreateElement("param", "", "name", "T", "type", "float"));
            }

            techniqueCommon.AppendChild(accessor);

            sourceEl.AppendChild(techniqueCommon);

            return sourceEl;
        }

        private XmlElement CreateFloatArray(string id, List<double> values)
        {
            StringBuilder valuesText = new StringBuilder();

            foreach (double value in values)
            {
                double dValue = (double) value;
                // Invariant culture keeps the decimal separator as "." whatever the machine
                // locale. Each value is followed by one space, so the text ends with a trailing
                // space.
                valuesText.AppendFormat(CultureInfo.InvariantCulture, "{0} ", dValue);
            }

            // The float_array count is the raw number of values, not tuples: 3 vertices give count
            // 9.
            XmlElement floatArray = CreateElement("float_array", valuesText.ToString(), "id", id, "count", values.Count.ToString());

            return floatArray;
        }

        private XmlElement CreateSurface(string materialName)
        {
            string surfaceID = GetSurfaceID(materialName);
            string imageID =   GetImageID(materialName);

            XmlElement newParam = CreateElement("newparam", "", "sid", surfaceID);
            XmlElement surface = CreateElement("surface", "", "type", "2D");

            // Forms a chain of references: the surface is initialised from the image id, the
            // sampler sources the surface sid, and the textured diffuse uses the sampler sid.
            surface.AppendChild(CreateElement("init_from", imageID));
            newParam.AppendChild(surface);

            return newParam;
        }

        private XmlElement CreateSampler(string materialName)
        {
            string samplerID = GetSamplerID(materialName);
            string surfaceID = GetSurfaceID(materialName);

            XmlElement newParam = CreateElement("newparam", "", "sid", samplerID);
            XmlElement sampler2D = CreateElement("sampler2D");

            sampler2D.AppendChild(CreateElement("source", surfaceID));

            newParam.AppendChild(sampler2D);

            return newParam;
        }

        private XmlElement CreateTechnique(ModelMaterial material)
        {
            XmlElement technique = CreateElement("technique", "", "sid", "COMMON");
            XmlElement phong = CreateElement("phong");

            technique.AppendChild(phong);

            phong.AppendChild(CreateColor("ambient", material.Ambient));

            XmlElement diffuse;

            // An untextured material gets a diffuse colour. A textured one gets a texture bound to
            // the texcoord set name "UVSET0" in place of that colour.
            if (String.IsNullOrEmpty(material.File))
            {
                diffuse = CreateColor("diffuse", material.Diffuse);
            }
            else
            {
                diffuse = CreateElement("diffuse");
                diffuse.AppendChild(CreateElement("texture", "", "texture", GetSamplerID(material.Name), "texcoord", "UVSET0"));
            }

            phong.AppendChild(diffuse);
            phong.AppendChild(CreateColor("specular", material.Specular));
            
            return technique;
        }

        private XmlElement CreateFloat(string name, float value)
        {
            XmlElement color = CreateElement(name);
            color.AppendChild(CreateElement("float", value.ToString(CultureInfo.InvariantCulture)));

            return color;
        }

        private XmlElement CreateColor(string name, Color value)
        {
            XmlElement color = CreateElement(name);
            // Each 0–255 channel, alpha included, is scaled to 0–1: R 255 becomes 1, and G 128
            // becomes about 0.502.
            color.AppendChild(CreateElement("color", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", value.R / 255.0, value.G / 255.0, value.B / 255.0, value.A / 255.0)));

            return color;
        }

        private XmlElement CreateElement(string name)
        {
            return CreateElement(name, "");
        }
        
        private XmlElement CreateElement(string name, string text, params string[] attributes)
        {
            XmlElement e = _doc.CreateElement(name);
            // Empty or null text leaves the element with no text node, so passing "" makes an
            // empty element.
            if (!String.IsNullOrEmpty(text)) e.InnerText = text;

            // attributes are read as name/value pairs, so the array length must be even. With an
            // odd count, attributes[i + 1] runs past the end of the array on the last pair.
            for (int i = 0; i < attributes.Length; i+= 2)
            {
                e.SetAttribute(attributes[i], attributes[i + 1]);
            }

            return e;
        }

        #region ID Methods...

        /// <summary>
        /// The ID methods add fixed suffixes to a mesh or material name, so every library that
        /// derives an id from the same name produces the same string and the "#" references
        /// resolve.
        /// </summary>
        private string GetVertexID(string meshName)
        {
            return meshName + "-vertex";
        }

        private string GetGeometryID(string meshName)
        {
            return meshName + "-geometry";
        }

        private string GetPositionID(string meshName)
        {
            return meshName + "-geometry-position";
        }

        private string GetNormalID(string meshName)
        {
            return meshName + "-geometry-normal";
        }

        private string GetUVID(string meshName)
        {
            return meshName + "-geometry-uv";
        }

        private string GetEffectID(string materialName)
        {
            return materialName + "-effect";
        }

        private string GetImageID(string materialName)
        {
            return materialName + "-image";
        }

        private string GetSamplerID(string materialName)
        {
            return materialName + "-image-sampler";
        }

        private string GetSurfaceID(string materialName)
        {
            return materialName + "-image-surface";
        }

        #endregion
    }
}
