/*
 * Copies the files a layer's export settings point at into a ScenePackage and returns a clone of
 * the settings rewritten to bare file names, as everything lands in the package root.
 * CopyResources(ExportLayer) branches on the export type, private overloads walk shape settings
 * and library materials, and every file goes through CopyResource, which remembers each lowercased
 * path for the copier's lifetime, so one instance per package copies each file once. 3DS and
 * COLLADA models are parsed so their textures are copied and references rewritten; failures
 * surface as ResourceCopyException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ZalroFen.Shared;
using ESRI.ArcGIS.Geometry;

namespace ZalroFen.MxExtension
{
    class ResourceCopier
    {
        #region Fields

        /// <summary>
        /// Lowercased full paths already handled, compared case-insensitively; a path is listed
        /// before its copy starts, so a model reached again is not recopied and a failed copy is
        /// not retried.
        /// </summary>
        private List<string> _copiedResources;
        private ScenePackage _package;

        #endregion

        public ResourceCopier(ScenePackage package)
        {
            _package = package;
            _copiedResources = new List<string>();
        }

        /// <summary>
        /// Copies resources referenced by the given layer settings into the specified package
        /// </summary>
        /// <param name="layerSettings"></param>
        /// <returns>Full copy of the original layer settings.</returns>
        public ExportLayer CopyResources(ExportLayer layerSettings)
        {            
            ExportLayer layerCopy;
            ExportType ty = layerSettings.ExportType;
            if (ty == ExportType.Template)
            {
                // The template's settings are bound to this layer and copied recursively, so the
                // result is a copy of the template settings, not of the layer's own.
                LayerTemplate template = Library.LoadTemplate(layerSettings.Template);
                template.Settings.Layer = layerSettings.Layer;
                layerCopy = this.CopyResources(template.Settings);
            }
            else
            {
                // New file names from the branches below are written into this clone.
                layerCopy = layerSettings.Clone();
                if (ty == ExportType.FieldMap)
                {
                    foreach (object value in layerCopy.SettingsMap.Keys)
                        CopyResources(layerCopy.SettingsMap[value], layerSettings.ShapeType);
                }
                else if (ty == ExportType.Image)
                {
                    // get resource used by layer
                    if (layerCopy.ImageType == ExportImageType.Reference)
                    {
                        // No file is copied here; the packaged copy just switches from referencing
                        // the image to copying it at raster size.
                        layerCopy.ImageType = ExportImageType.Copy;
                        layerCopy.UseRasterSize = true;
                    }
                }
                else if (ty == ExportType.ModelAttribute)
                {
                    // Each field value from GetUniqueValues is treated as a model file and copied;
                    // the returned names are not written back, as the values come from attribute
                    // data rather than the settings.
                    foreach (string id in ArcUtil.GetUniqueValues(layerSettings.Layer, layerSettings.ModelField, 100))
                    {
                        CopyResource(id);
                    }
                }
                else if (ty == ExportType.Random)
                {
                    foreach (ExportSettings settings in layerCopy.RandomChoices)
                    {
                        if (settings.UseSettings)
                            this.CopyResources(settings, layerSettings.ShapeType);
                    }
                }
                else if (ty == ExportType.Single)
                {
                    this.CopyResources(layerCopy.Settings, layerSettings.ShapeType);
                }
            }
            return layerCopy;
        }

        #region Private Methods

        void CopyResources(ExportSettings settings, esriGeometryType shapeType)
        {            
            // Polygons and polylines not reduced to their centroid copy the exported side and top
            // materials; points, multipoints and centroid shapes copy the model file and store its
            // bare name. Other geometry types copy nothing.
            if ((shapeType == esriGeometryType.esriGeometryPolygon
                || shapeType == esriGeometryType.esriGeometryPolyline)
                && !settings.UseCentroidOfPoly)
            {
                if (settings.Sides.Export)
                    CopyResources(settings.Sides);
                if (settings.Top.Export)
                    CopyResources(settings.Top);
            }
            else if (shapeType == esriGeometryType.esriGeometryPoint
                || shapeType == esriGeometryType.esriGeometryMultipoint
                || settings.UseCentroidOfPoly)
            {                
                settings.ModelFile = CopyResource(settings.ModelFile);
            }
        }

        void CopyResources(ExportTopSettings settings)
        {
            // Only texture materials tied to a library material have files to copy.
            if (settings.Material.MaterialType == ExportMaterialType.Texture
                && settings.Material.LibraryMaterial != null)
            {
                CopyMaterial(settings.Material.LibraryMaterial);
            }
        }

        void CopyMaterial(LibraryMaterial material)
        {
            // Image materials are pointed at the copied file's bare name. Script materials copy
            // each Image parameter found by Library.SearchLibrary and store the new name, copy the
            // whole background folder for Background parameters, and copy referenced files without
            // renaming; unresolved names are skipped.
            if (material.MaterialType == LibraryMaterialType.Image)
            {
                if (material.Location != null)
                    material.ForceLocation(this.CopyResource(material.Location));
            }
            else
            {
                string filename;
                foreach (LibraryMaterialParameter param in material.Parameters)
                {
                    if (param.Type == ParameterType.Image)
                    {
                        filename = Library.SearchLibrary(param.Value);
                        if (!String.IsNullOrEmpty(filename))
                        {
                            param.Value = this.CopyResource(filename);
                        }
                    }
                    else if (param.Type == ParameterType.Background)
                        CopyBackground(param.Value);
                }
                foreach (string f in material.ReferencedFiles)
                {
                    filename = Library.SearchLibrary(f);
                    if (!String.IsNullOrEmpty(filename))
                        this.CopyResource(filename);
                }
            }
        }
                
        public void CopyBackground(string name)
        {
            // Copies each file directly inside the library folder Backgrounds\<name without
            // extension>, e.g. Mountains.xml uses Backgrounds\Mountains; subfolders are not
            // copied, and a missing folder makes GetFiles throw unwrapped.
            string shortname = Path.GetFileNameWithoutExtension(name);
            string dir = Library.GetFullPath(@"Backgrounds\" + shortname);
            DirectoryInfo d = new DirectoryInfo(dir);
            foreach (FileInfo f in d.GetFiles())
            {
                this.CopyResource(f.FullName);
            }
        }

        string CopyResource(string sourceFile)
        {
            // Resolves the name through the library and copies it once by extension: .dae and .3ds
            // models are rewritten on the way in, other files go in unchanged. A missing file is
            // skipped quietly, yet Models\tree.3ds still yields tree.3ds.
            string filename = Library.GetFullPath(sourceFile);
            if (File.Exists(filename))
            {
                string name = filename.ToLower();
                string ext = Path.GetExtension(name);
                if (!_copiedResources.Contains(name))
                {
                    _copiedResources.Add(name);
                    try
                    {
                        if (ext == ".dae")
                        {
                            CopyDAEModel(filename);
                        }
                        else if (ext == ".3ds")
                        {
                            Copy3DSModel(filename);
                        }
                        else
                        {
                            _package.CopyIntoPackage(filename);
                        }
                    }
                    catch (Exception x)
                    {
                        // Every failure, including a ResourceCopyException from a nested texture
                        // copy, is wrapped with this file's resolved path.
                        throw new ResourceCopyException(filename, x);
                    }
                }
            }
            // Return the original filename, since we should copy all resources to 
            //  root of package.
            return Path.GetFileName(sourceFile);
        }

        private void Copy3DSModel(string modelFile)
        {
            string name;
            string saveDir = Directory.GetCurrentDirectory();
            try
            {
                // The process-wide current directory moves to the model's folder so
                // Path.GetFullPath resolves stored texture names against it; finally restores it
                // even when loading or saving fails.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(modelFile));
                ThreeDSFile m = new ThreeDSFile();
                m.Load(modelFile);
                if (m.Chunks.Count > 0)                
                {
                    ThreeDSChunk first = m.Chunks[0];
                    // Only map names under MDATA, MAT_ENTRY and MAT_TEXMAP in the first top-level
                    // chunk are followed; each is copied and replaced by its bare name before the
                    // model is saved into the package under its own name.
                    foreach (MAT_MAPNAMEChunk child in first.SearchChildren(ChunkType.MDATA,
                        ChunkType.MAT_ENTRY, ChunkType.MAT_TEXMAP, ChunkType.MAT_MAPNAME))
                    {																			
						name = Path.GetFullPath(child.FileName);
                        CopyResource(name);
						child.FileName = Path.GetFileName(name);
                    }
                }
				name = Path.GetFileName(modelFile);
				m.Save(_package.AddNewFile(name));
            }
            finally
            {
                Directory.SetCurrentDirectory(saveDir);
            }
        }

        private void CopyDAEModel(string modelFile)
        {
            string name;            
            string saveDir = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(Path.GetDirectoryName(modelFile));

                XmlDocument xdoc = new XmlDocument();
                // With no resolver, loading fetches no external resources such as a DTD.
                xdoc.XmlResolver = null;
                xdoc.Load(modelFile);                

                // Only image paths under library_images are followed and rewritten; names are
                // matched by their local part, so a model declaring its namespace matches too.
                foreach (XmlElement e in xdoc.SelectNodes(
                    "descendant::*[local-name()='library_images']/*[local-name()='image']/*[local-name()='init_from']"))
                {
                    // Relative paths resolve against the model's folder: textures/bark.png in
                    // C:\m\tree.dae becomes C:\m\textures\bark.png, is copied, and the element
                    // keeps bark.png.
                    name = Path.GetFullPath(e.InnerText);
					CopyResource(name);
                    e.InnerText = Path.GetFileName(name);
                }
                name = Path.GetFileName(modelFile);
                xdoc.Save(_package.AddNewFile(name));
            }
            finally
            {
                Directory.SetCurrentDirectory(saveDir);
            }
        }

        #endregion
    }

    #region Exceptions

    /// <summary>
    /// Message and ResourceName carry the resolved full path of the file that failed.
    /// </summary>
    class ResourceCopyException: Exception
    {
        #region Fields
        private string _resourceName;
        #endregion

        #region Constructors
        public ResourceCopyException(string resourceName, Exception innerException)
            : base(String.Format("Unable to copy {0} into output directory.", resourceName), innerException)
        {
            _resourceName = resourceName;
        }
        #endregion

        #region Public Properties
        public string ResourceName
        {
            get { return _resourceName; }
        } 
        #endregion
    }

    #endregion
}
