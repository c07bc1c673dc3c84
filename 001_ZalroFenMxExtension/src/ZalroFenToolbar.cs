/*
 * Defines the extension's toolbar COM class, which registers itself under the ArcMap command bars
 * category during COM registration and removes itself on unregistration. Its items are named by
 * ProgId, beginning with the main menu so the full menu opens from the toolbar, followed by direct
 * buttons for settings, export, export-selected and viewer launch. Errors during construction are
 * shown through Util.ShowError with no owner.
 */
#region // Using statements for ESRI DLLs
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using System;
using System.Runtime.InteropServices;
#endregion

namespace ZalroFen.MxExtension
{
  /// <summary>
  /// This class is derived from the ESRI.ArcGIS.ADF.BaseClasses.BaseToolbar class
  /// and is the representation of the ZalroFen.Toolbar COM object.
  /// </summary>

  [Guid("d8611fac-d83c-4ae4-bc88-b6e122e9a25c")]
  [ComVisible(true)]
  [ProgId("ZalroFen.Toolbar")]
  public class ZalroFenToolbar : BaseToolbar
  {
    public const string ClassId = "d8611fac-d83c-4ae4-bc88-b6e122e9a25c";

    public const string ProgId = "ZalroFen.Toolbar";

    [ComRegisterFunction()]
    static void ComRegister(string regKey)
    {
      MxCommandBars.Register(regKey);
    }

    [ComUnregisterFunction()]
    static void ComUnregister(string regKey)
    {
      MxCommandBars.Unregister(regKey);
    }

    #region Constructor
    public ZalroFenToolbar()
    {
      try
      {
        m_barID = "ZalroFenToolbar";
        m_barCaption = "Scenario 3D";
        base.AddItem("ZalroFen.MainMenu");
        base.AddItem("ZalroFen.SettingsCmd");
        base.AddItem("ZalroFen.ExportCmd");
        base.AddItem("ZalroFen.ExportSelectedCmd");
        base.AddItem("ZalroFen.LaunchViewerCmd");
      }
      catch (Exception e)
      {
        Util.ShowError(null, e);
      }
    }
    #endregion
  }
}
