/*
 * Defines the COM-visible help submenu: Contents and Search, then a separator started by
 * BeginGroup, then About, with each item added by its command's ProgId.
 */
#region // Using statements for ESRI DLLs
using ESRI.ArcGIS.ADF.BaseClasses;
#endregion
using System.Runtime.InteropServices;

namespace ZalroFen.MxExtension
{
  [ComVisible(true)]
  [Guid("2164312F-75B8-4aaa-A0FA-BAD6F0B3CC69")]
  [ProgId("ZalroFen.HelpMenu")]
  public class HelpMenu : BaseMenu
  {
    public const string ClassId = "2164312F-75B8-4aaa-A0FA-BAD6F0B3CC69";

    public const string ProgId = "ZalroFen.HelpMenu";

    public HelpMenu()
    {
      m_barCaption = "Help";
      m_barID = "ZalroFen_HelpMenu";
      // Items are named by the ProgId strings declared on the help command classes.
      AddItem("ZalroFen.HelpContentsCmd");
      AddItem("ZalroFen.HelpSearchCmd");
      BeginGroup();
      AddItem("ZalroFen.HelpAboutCmd");
    }
  }
}
