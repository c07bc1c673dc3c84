/*
 * Three COM-registered help commands, each always enabled whatever the extension state, license or
 * layers. Contents opens the help server's table of contents and reports any failure through
 * Util.ShowError. Search opens the search view with the application window handle, and About shows
 * AboutWindow modally over the application window, then disposes it.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalroFen.MxExtension
{
  [Guid("44019DE6-F715-438e-A632-3A8ECBCF4DD3")]
  [ComVisible(true)]
  [ProgId("ZalroFen.HelpContentsCmd")]
  public class HelpContentsCommand : BaseCommand
  {
    public const string ClassId = "44019DE6-F715-438e-A632-3A8ECBCF4DD3";
    public const string ProgId = "ZalroFen.HelpContentsCmd";

    public HelpContentsCommand()
    {
      m_caption = "Contents";
      m_name = "ZalroFen_HelpContentsCmd";
    }

    public override void OnClick()
    {
      try
      {
        ZalroFen.HelpServer.HelpServer.DisplayTOC();
      }
      catch (Exception e)
      {
        Util.ShowError(AppWindow, e);
      }
    }

    /// <summary>
    /// Overrides the extension and license checks in BaseCommand so help stays available when those
    /// checks would fail.
    /// </summary>
    public override bool Enabled { get { return true; } }
  }

  [Guid("A17F6B91-22F0-4c74-8CA2-ACE078919842")]
  [ComVisible(true)]
  [ProgId("ZalroFen.HelpSearchCmd")]
  public class HelpSearchCommand : BaseCommand
  {
    public const string ClassId = "A17F6B91-22F0-4c74-8CA2-ACE078919842";
    public const string ProgId = "ZalroFen.HelpSearchCmd";

    public HelpSearchCommand()
    {
      m_caption = "Search";
      m_name = "ZalroFen_HelpSearchCmd";
    }

    public override void OnClick()
    {
      // AppWindow falls back to handle 0 when no application hook was stored, and the handle is
      // narrowed to a 32-bit int for DisplaySearch.
      ZalroFen.HelpServer.HelpServer.DisplaySearch(AppWindow.Handle.ToInt32());
    }

    public override bool Enabled { get { return true; } }
  }

  [Guid("E6768DD2-BCC1-45b3-9A29-77D5D5E9B838")]
  [ComVisible(true)]
  [ProgId("ZalroFen.HelpAboutCmd")]
  public class HelpAboutCommand : BaseCommand
  {
    public const string ClassId = "E6768DD2-BCC1-45b3-9A29-77D5D5E9B838";
    public const string ProgId = "ZalroFen.HelpAboutCmd";

    public HelpAboutCommand()
    {
      m_caption = "About";
      m_name = "ZalroFen_HelpAbout";
    }

    public override void OnClick()
    {
      AboutWindow dlg = new AboutWindow();
      // ShowDialog blocks until the window closes, so Dispose runs only after the user dismisses
      // it.
      dlg.ShowDialog(AppWindow);
      dlg.Dispose();
    }

    public override bool Enabled { get { return true; } }
  }
}
