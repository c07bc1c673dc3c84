/*
 * Shows the scene settings dialog for the current document. OnClick fetches the scene settings
 * with GetSceneSettings(true). If that returns null, it reports that the extension cannot be found
 * and stops. Otherwise it opens ExportSettingsWindow modally, passing both the extension and the
 * settings. Errors raised while the dialog is open are shown to the user. The window is disposed
 * afterwards either way. Caption and Name come from property overrides.
 */
namespace ZalroFen.MxExtension
{
    using ESRI.ArcGIS.ADF.CATIDs;
    using ESRI.ArcGIS.ArcMapUI;
    using ESRI.ArcGIS.Framework;
    using ZalroFen.MxExtension.Properties;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [Guid("ca12e564-6935-4102-9659-a1d9130364be"), ComVisible(true), ProgId("ZalroFen.SettingsCmd")]
    public class SettingsCommand : BaseCommand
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
        public const string ClassId = "ca12e564-6935-4102-9659-a1d9130364be";
        public const string ProgId = "ZalroFen.SettingsCmd";

        public SettingsCommand()
        {
            _requireLayers = true;
            try
            {
                m_toolTip = "Scenario 3D Scene Settings";
                m_message = "Edit Scenario 3D scene settings for this document.";
                m_bitmap = Resources.s3d_cube_settings;
                m_helpID = (int)HelpID.Settings;
                m_helpFile = _helpFile;

            }
            catch (Exception ex)
            {
                Util.ShowError(null, ex);
            }
        }


        public override void OnClick()
        {
            // A null result is treated as the extension being absent, so the dialog is never
            // opened without settings.
            ExportScene settings = GetSceneSettings(true);
            if (settings == null)
            {
                MessageBox.Show(AppWindow, "Unable to locate ZalroFen extension.",
                    "Scenario 3D", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            ExportSettingsWindow esw = new ExportSettingsWindow(GetS3DExtension(), settings);
            try
            {
                // Exceptions here are caught and shown, not rethrown, so the Dispose call below
                // always runs.
                esw.ShowDialog(this.AppWindow);
            }
            catch (Exception ex)
            {
                Util.ShowError(this.AppWindow, ex);
            }
            // Disposal follows the try/catch, so the window is released after a normal close and
            // after an error.
            esw.Dispose();
        }

        public override string Caption
        {
            get
            {
                return "3D Scene Settings";
            }
        }

        public override string Name
        {
            get
            {
                return "ZalroFen_SettingsCmd";
            }
        }


    }
}
