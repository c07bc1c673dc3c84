/*
 * Builds the extension's main menu COM class. It lists the settings, export, export-selected and
 * viewer-launch commands, then the nested help menu, then the clear-scene command, with each later
 * group started by BeginGroup. Items are referenced by ProgId strings, and any exception during
 * construction is reported through Util.ShowError without an owner window.
 */
#region // Using statements for ESRI DLLs
using ESRI.ArcGIS.ADF.BaseClasses;
#endregion
using System;
using System.Runtime.InteropServices;

namespace ZalroFen.MxExtension
{
  /// <summary>
  /// This class is derived from the BaseMenu abstract class and is the
  /// representation of the ZalroFen.Menu COM object.
  /// </summary>
  [ComVisible(true)]
  [Guid("7C8F0CE5-585A-4636-990B-B5E352CC2EEF")]
  [ProgId("ZalroFen.MainMenu")]
  public class ZalroFenMenu : BaseMenu
  {
    public const string ClassId = "7C8F0CE5-585A-4636-990B-B5E352CC2EEF";

    public const string ProgId = "ZalroFen.MainMenu";

    #region Constructor

    public ZalroFenMenu()
    {
      try
      {
        m_barCaption = "Scenario 3D";
        AddItem("ZalroFen.SettingsCmd");
        AddItem("ZalroFen.ExportCmd");
        AddItem("ZalroFen.ExportSelectedCmd");
        AddItem("ZalroFen.LaunchViewerCmd");
        BeginGroup();
        AddItem("ZalroFen.HelpMenu");
        BeginGroup();
        AddItem("ZalroFen.ClearSceneCmd");
      }
      catch (Exception e)
      {
        Util.ShowError(null, e);
      }
    }
    #endregion
  }
}
