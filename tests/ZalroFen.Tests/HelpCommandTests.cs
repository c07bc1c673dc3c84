/*
 * Checks that the help commands and the Help buttons of the scene and layer settings windows each
 * reach the help viewer. The HHCTRL_LOG environment variable points at a temporary file, and the
 * lines logged there are compared with the calls. Each test starts a HostApplication with a Form
 * as its window in the constructor and exits it in Dispose. The About test instead polls
 * Application.OpenForms from a timer while the about window is open.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ESRI.ArcGIS.esriSystem;
using HostStandIn;
using ZalroFen.MxExtension;
using Xunit;

namespace ZalroFen.Tests
{
  /// <summary>
  /// The help menu's commands and the windows' Help buttons, as the stand-in host runs them.
  /// </summary>
  public class HelpCommandTests : IDisposable
  {
    readonly HostApplication _app = new HostApplication();
    readonly string _log = Path.GetTempFileName();

    public HelpCommandTests()
    {
      _app.Start(null);
      _app.Window = new Form();
      // The test compares the whole log file, so every help call made after this point must appear
      // in its expected list.
      Environment.SetEnvironmentVariable("HHCTRL_LOG", _log);
    }

    public void Dispose()
    {
      Environment.SetEnvironmentVariable("HHCTRL_LOG", null);
      _app.Exit();
      _app.Window.Dispose();
    }

    /// <summary>
    /// Looks the command up by ProgID through a UIDClass and runs its Execute. The two false
    /// arguments are passed to Find as they stand.
    /// </summary>
    void Execute(string progId)
    {
      UID id = new UIDClass();
      id.Value = progId;
      _app.Find(id, false, false).Execute();
    }

    // Clicks the window's Help button and returns the help page the window names.
    static string ClickHelp(Form window)
    {
      // btnHelp_Click is private, so it is reached through reflection and called with a null
      // sender.
      window.GetType().GetMethod("btnHelp_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
      return (string)window.GetType().GetField("_HelpTopic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }

    [Fact]
    public void HelpMenuAndHelpButtonsReachTheHelpViewer()
    {
      ZalroFenExtension extension = ZalroFenExtension.GetInstance(_app);
      Execute(HelpContentsCommand.ProgId);
      Execute(HelpSearchCommand.ProgId);
      // CreateScene gives the export window a scene to work on. Neither window is shown before its
      // Help click.
      string scenePage = ClickHelp(new ExportSettingsWindow(extension, extension.CreateScene()));
      string layerPage = ClickHelp(new LayerSettingsWindow(_app));

      // The lines must come in call order: contents, then search with an empty query, then the
      // scene page and then the layer page, each appended to the help file after '::/'.
      Assert.Equal(new[]
      {
        "hhctrl: command=0x1 file=" + ZalroFen_Help.HTML_HELP_FILE + " data=0",
        "hhctrl: command=0x3 file=" + ZalroFen_Help.HTML_HELP_FILE + " query=\"\"",
        "hhctrl: command=0x0 file=" + ZalroFen_Help.HTML_HELP_FILE + "::/" + scenePage + " data=0",
        "hhctrl: command=0x0 file=" + ZalroFen_Help.HTML_HELP_FILE + "::/" + layerPage + " data=0",
      }, File.ReadAllLines(_log));
    }

    [Fact]
    public void AboutShowsTheProductDescription()
    {
      string shown = null;
      // The About window blocks Execute until it closes. This Windows Forms timer ticks on the
      // same UI thread inside that wait, finds the window and closes it, and disposes itself on
      // the first match.
      Timer timer = new Timer { Interval = 50 };
      timer.Tick += (s, e) =>
      {
        AboutWindow about = Application.OpenForms.OfType<AboutWindow>().FirstOrDefault();
        if (about != null)
        {
          timer.Dispose();
          // Label texts are joined with newlines in control order, so Description must equal
          // exactly that joined text.
          shown = string.Join("\n", about.Controls.OfType<Label>().Select(l => l.Text));
          about.Close();
        }
      };
      timer.Start();

      Execute(HelpAboutCommand.ProgId);

      Assert.Equal(ZalroFenExtension.GetInstance(_app).Description, shown);
    }
  }
}
