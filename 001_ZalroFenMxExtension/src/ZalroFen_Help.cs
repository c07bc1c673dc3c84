/*
 * Holds the help file name and the paths of two topic pages inside it, one for layer settings and
 * one for scene settings.
 */
using System.Windows.Forms;

namespace ZalroFen.MxExtension
{
    public class ZalroFen_Help
    {
        public const string HTML_HELP_FILE = "ZalroFen.chm";
        public const string Scenario_3D_Layer_Settings = @"Scenario_3D_Exporter\3D_Layer_Settings\3D_Settings.htm";
        public const string Scenario_3D_Scene_Settings = @"Scenario_3D_Exporter\3D_Scene_Settings\3D_Scene_Settings.htm";
    }
}
