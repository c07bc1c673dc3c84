/*
 * Asks the user to confirm, then resets the document's 3D scene settings through the extension's
 * CreateScene and removes the per-layer export extension from every layer of every map. Any
 * exception from the reset or the layer loop is caught and shown with Util.ShowError. The COM
 * hooks pass the registry key on to MxCommands.
 */
namespace ZalroFen.MxExtension
{
    using ESRI.ArcGIS.ADF.CATIDs;
    using ZalroFen.MxExtension.Properties;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [Guid("FBE64302-FC7C-4252-B24F-2F0DC2C383FF"), ProgId("ZalroFen.ClearSceneCmd"), ComVisible(true)]
    public class ClearSceneCommand : BaseCommand
    {
        /// <summary>
        /// Must stay identical to the Guid attribute on the class, because the class is registered
        /// and found under that value.
        /// </summary>
        public const string ClassId = "FBE64302-FC7C-4252-B24F-2F0DC2C383FF";
        public const string ProgId = "ZalroFen.ClearSceneCmd";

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

        public ClearSceneCommand()
        {
            this.m_caption = "Clear 3D Settings";
            this.m_name = "ZalroFen_ClearSceneCmd";
        }

        public override void OnClick()
        {
            // The question is asked before the try block. Any answer other than Yes leaves the
            // document unchanged.
            DialogResult result = MessageBox.Show(AppWindow, "Are you sure you want to clear the 3D scene settings for this document?",
                "Clear Scene Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            try
            {
                if (result == DialogResult.Yes)
                {
                    // The scene is reset before any layer is touched, so if CreateScene throws,
                    // the layer extensions stay as they were.
                    GetS3DExtension().CreateScene();
                    // clear layer extensions from all layers
                    foreach (ESRI.ArcGIS.Carto.IMap map in ArcUtil.GetMaps(this.MapDocument))
                    {
                        foreach (ESRI.ArcGIS.Carto.ILayer layer in ArcUtil.GetLayers(map))
                        {
                            Export3DLayerExt.RemoveLayerExtension(layer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowError(this.AppWindow, ex);
            }
        }

      }
}
