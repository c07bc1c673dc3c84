/*
 * Defines the COM-visible Debug menu, which lists the message-window and clear-scene commands by
 * ProgId; any exception while building it is shown through Util.ShowError with no owner window.
 */
#region // Using statements for ESRI DLLs
using ESRI.ArcGIS.ADF.BaseClasses;
#endregion
using System;
using System.Runtime.InteropServices;

namespace ZalroFen.MxExtension
{
  [Guid("15CE7BD8-74BB-4568-ADD7-06BCCFA39C41")]
  [ComVisible(true)]
  [ProgId("ZalroFen.DebugMenu")]
  public class DebugMenu : BaseMenu
  {
    /// <summary>
    /// Same value as the Guid attribute on the class.
    /// </summary>
    public const string ClassId = "15CE7BD8-74BB-4568-ADD7-06BCCFA39C41";

    public const string ProgId = "ZalroFen.DebugMenu";

    #region Constructor

    public DebugMenu()
    {
      try
      {
        m_barCaption = "Debug";
        m_barID = "ZalroFen_DebugMenu";
        AddItem("ZalroFen.MessageWindowCmd");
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
