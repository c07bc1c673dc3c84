/*
 * Runs a full export of the document's 3D scene. OnClick takes the export folder from the
 * extension's scene settings, or a fixed default, and creates it if needed. When data or resources
 * are to be copied, it asks the user to confirm first. It then walks each map's top-level raster
 * and feature layers to set their export priority, and passes the settings to SceneExporter while
 * a progress window is open. The command is enabled only when the base class allows it and scene
 * settings exist.
 */
namespace ZalroFen.MxExtension
{
    using ESRI.ArcGIS.ADF.CATIDs;
    using ESRI.ArcGIS.ArcMapUI;
    using ESRI.ArcGIS.Carto;
    using ZalroFen.MxExtension.Properties;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [Guid("a1e5cb37-7f53-4b35-8637-62a9967c94db"), ProgId("ZalroFen.ExportCmd"), ComVisible(true)]
    public class ExportCommand : BaseCommand
    {
        public const string ClassId = "a1e5cb37-7f53-4b35-8637-62a9967c94db";
        public const string ProgId = "ZalroFen.ExportCmd";

        [ComRegisterFunction]
        private static void ComRegister(string regKey)
        {
            MxCommands.Register(regKey);
        }

        [ComUnregisterFunction]
        private static void ComUnregister(string regKey)
        {
            MxCommands.Unregister(regKey);
        }

        public ExportCommand()
        {
            // Set before the try block so the flag holds even if loading the bitmap resource
            // throws.
            _requireLayers = true;
            try
            {
                m_toolTip = "Export 3D Scene";
                m_message = "Export maps and layers to the 3D scene.";
                m_bitmap = Resources.s3d_cube_export;
                m_name = "ZalroFen_ExportCmd";
                m_caption = "Export Now";
                m_helpID = (int)HelpID.ExportNow;
                m_helpFile = _helpFile;
            }
            catch (Exception ex)
            {
                Util.ShowError(null, ex);
            }
        }

        public override void OnClick()
        {
            ZalroFenExtension ext = ZalroFenExtension.GetInstance(_App); ;
            ExportScene settings = ext.Scene;

            string exportDir;

            if (settings != null)
            {
                // The configured export path wins; FixedSettings.SceneDir is used only when the
                // extension has no scene settings.
                exportDir = settings.ExportPath;
            }
            else
            {
                exportDir = FixedSettings.SceneDir;
            }

            if (!System.IO.Directory.Exists(exportDir))
            {
                // CreateDirectory also creates any missing parent folders, so a nested export path
                // works on first use.
                System.IO.Directory.CreateDirectory(exportDir);
            }

            IMxDocument mxDoc = MapDocument;

            uint exportIndex = 1;
            bool cancelled = false;

            if (settings.CopyData || settings.CopyResources)
            {
                // The warning text is built from the two flags. With both set it reads "You have
                // chosen to export scene resources and data, which can..."; with only CopyData set
                // it reads "...export scene data, which...".
                System.Text.StringBuilder sb = new System.Text.StringBuilder("You have chosen to export ");
                if (settings.CopyResources)
                {
                    sb.Append("scene resources");
                    if (settings.CopyData)
                    {
                        sb.Append(" and data");
                    }
                }
                else if (settings.CopyData)
                {
                    sb.Append("scene data");
                }
                sb.Append(", which can increase the time required to ");
                sb.Append("export the scene and produce a large scene file.  Do you want to continue?");
                DialogResult result = MessageBox.Show(AppWindow, sb.ToString(),
                    "Export Scene", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                // The box offers only Yes and No, so any answer but Yes skips the whole export
                // below.
                cancelled = result != DialogResult.Yes;
            }

            if (!cancelled)
            {
                for (int mapIdx = 0; mapIdx < mxDoc.Maps.Count; ++mapIdx)
                {
                    IMap map = mxDoc.Maps[mapIdx];
                    // Called once for each map before its layers are visited.
                    settings.Maps.GetExportMap(map);
                    for (int layerIdx = 0; layerIdx < map.LayerCount; ++layerIdx)
                    {
                        // get_Layer indexes only the map's top-level layers, so layers inside
                        // group layers are not reached by this loop.
                        ILayer layer = map.get_Layer(layerIdx);

                        if (layer is IRasterLayer || layer is IFeatureLayer)
                        {
                            // A null result means the layer has no export entry, and its priority
                            // is left as it was.
                            ExportLayer export = settings.GetExportLayer(layer, false);
                            if (export != null)
                            {
                                // Image exports get priority 0 and every other export type gets
                                // priority 2.
                                if (export.ExportType == ExportType.Image)
                                {
                                    export.Priority = 0;
                                }
                                else
                                {
                                    export.Priority = 2;
                                }
                            }
                        }
                        // increment anyway to keep exportIndex consistent
                        ++exportIndex;
                    }
                }

                try
                {
                    SceneExporter exporter = new SceneExporter();
                    // The window is given the exporter before Export starts, so it is already
                    // showing while the export runs.
                    ExportProgressWindow.Show(AppWindow, exporter);

                    exporter.Export(settings);

                    if (exporter.Cancelled)
                    {
                        MessageBox.Show(AppWindow, "The scene export was cancelled.",
                            "Export Scene", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex)
                {
                    Util.ShowError(AppWindow, ex);
                }
                finally
                {
                    // Runs whether the export finishes, is cancelled or throws, so the progress
                    // window never stays open.
                    ExportProgressWindow.CloseInstance();
                }
                // Cleared after every export attempt, including failed ones, because the catch
                // above does not rethrow.
                ExportPreviewer.Instance = null;
            }
        }


        public override bool Enabled
        {
            get
            {
                return base.Enabled && HasSceneSettings;
            }
        }
    }
}
