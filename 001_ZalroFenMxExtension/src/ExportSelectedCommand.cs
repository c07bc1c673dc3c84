/*
 * Opens a modal dialog for exporting only the layers the user picks, seeded with the document's
 * scene settings from GetSceneSettings(true). Caption and Name are returned by property overrides
 * rather than set in fields as the other commands do. The command is enabled only when the base
 * class allows it and scene settings exist. The dialog is disposed as soon as it closes.
 */
namespace ZalroFen.MxExtension
{
    using ESRI.ArcGIS.ADF.CATIDs;
    using ZalroFen.MxExtension.Properties;
    using System;
    using System.Runtime.InteropServices;

    [Guid("84A237F1-AE5E-4087-8361-8DA1575FCE9D")]
    [ProgId("ZalroFen.ExportSelectedCmd")]
    [ComVisible(true)]
    public class ExportSelectedCommand : BaseCommand
    {
        #region COM Registration Function(s)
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
        #endregion

        /// <summary>
        /// Must match the Guid attribute above, because the class is registered under that value.
        /// </summary>
        public const string ClassId = "84A237F1-AE5E-4087-8361-8DA1575FCE9D";
        public const string ProgId = "ZalroFen.ExportSelectedCmd";

        public ExportSelectedCommand()
        {
            // Set before the try block so it holds even if the resource or help setup throws.
            _requireLayers = true;
            try
            {
                m_toolTip = "Export Selected Layers";
                m_message = "Export selected layers to the 3D scene.";
                m_bitmap = Resources.s3d_cube_selected;
                m_helpID = (int)HelpID.ExportSelected;
                m_helpFile = _helpFile;
            }
            catch (Exception ex)
            {
                Util.ShowError(null, ex);
            }
        }

        public override string Caption
        {
            get
            {
                return "Export Selected";
            }
        }

        public override string Name
        {
            get
            {
                // Returned on every call, so the name cannot vary between instances.
                return "ZalroFen_ExportSelectedCmd";
            }
        }

        public override void OnClick()
        {
            ExportSelectedDialog exSel = new ExportSelectedDialog(GetSceneSettings(true));
            exSel.ShowDialog(AppWindow);
            exSel.Dispose();
        }

        public override bool Enabled
        {
            get
            {
                // Both checks must pass; without scene settings the dialog would have nothing to
                // seed it.
                return (base.Enabled && HasSceneSettings);
            }
        }
    }
}
