/*
 * End-to-end tests of the add-in's link with the viewer. The constructor puts roads and parcels in
 * the first map and spots in a second, then marks every map and layer for export. It saves and
 * reopens the document, connects the test's messenger, and waits until the add-in counts one
 * client. Messages reaching the test's messenger are collected in _received under a lock. Next
 * takes the first of a type out of that list, and Sync uses a KeepAlive round trip so that
 * everything sent before has been handled. xUnit builds a new instance for each test, so each test
 * starts from its own document and link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using HostStandIn;
using ZalroFen.MxExtension;
using ZalroFen.Shared;
using Xunit;
using Message = ZalroFen.Shared.Message;
using Timer = System.Windows.Forms.Timer;

namespace ZalroFen.Tests
{
  /// <summary>
  /// The link with the viewer as the stand-in host runs the add-in, on a document opened from a
  /// saved file (two maps, scene settings, layer IDs); a messenger here stands in for the viewer.
  /// </summary>
  public class ViewerLinkTests : IDisposable
  {
    readonly HostApplication _app = new HostApplication();
    readonly string _data = TestData.Create();
    /// <summary>
    /// The test's own messenger listens on a free port and plays the viewer.
    /// </summary>
    readonly ZalroFenMessenger _viewer = new ZalroFenMessenger(MessengerTests.FreePort());
    /// <summary>
    /// The messenger's event adds to this list while the test thread reads and removes, hence every
    /// access takes the lock.
    /// </summary>
    readonly List<Message> _received = new List<Message>();
    readonly MapClass _first, _second;
    readonly ILayer _roads, _parcels;

    public ViewerLinkTests()
    {
      Program.Install(AppDomain.CurrentDomain.BaseDirectory);
      _app.Start(null);
      // The window is set after Start, and the table-of-contents test below reads it.
      _app.Window = new MainWindow(_app);
      _app.Doc.AddData(_app.Doc.FocusMap, Path.Combine(_data, "roads.shp"));
      _app.Doc.AddData(_app.Doc.FocusMap, Path.Combine(_data, "parcels.shp"));
      // InsertMap returns the new second map, so spots is the only layer there.
      _app.Doc.AddData(_app.Doc.InsertMap(), Path.Combine(_data, "spots.shp"));
      ExportScene scene = Extension.CreateScene();
      for (int i = 0; i < _app.Doc.Maps.Count; i++)
      {
        // Every layer of every map is set to Export, so each one has a layer ID the messages can
        // use.
        scene.Maps.AddExportMap(_app.Doc.Maps.get_Item(i));
        foreach (ILayer layer in ((MapClass)_app.Doc.Maps.get_Item(i)).Layers)
          scene.GetExportLayer(layer, true).Export = true;
      }
      // Only the name is set here; the file is not written, which the launch test relies on for
      // its missing-file case.
      scene.ExportFileName = Path.Combine(_data, "link.scene");
      // Focus goes back to the first map before saving, so the reopened document starts on _first.
      _app.Doc.SetFocusMap(_app.Doc.Maps.get_Item(0));
      string document = Path.Combine(_data, "link" + Program.DocumentExtension);
      _app.Doc.Save(document);
      _app.Doc.Open(document);

      // The map and layer fields are taken only after Open, so they are the objects of the
      // reopened document.
      _first = (MapClass)_app.Doc.Maps.get_Item(0);
      _second = (MapClass)_app.Doc.Maps.get_Item(1);
      _roads = _first.Layers[0];
      _parcels = _first.Layers[1];
      // The handler is attached before Connect, so no early message is lost.
      _viewer.MessageReceived += (s, e) => { lock (_received) _received.Add(e.Message); };
      WaitFor(() => _viewer.Connect(Extension.Messenger.ServerPipeName));
      WaitFor(() => Extension.Messenger.Clients.Count == 1);
    }

    public void Dispose()
    {
      // The viewer side is closed first, then the host exits, then its window is disposed.
      _viewer.Close();
      _app.Exit();
      _app.Window.Dispose();
    }

    ZalroFenExtension Extension
    {
      get { return ZalroFenExtension.GetInstance(_app); }
    }

    uint MapID(IMap map)
    {
      // Map IDs come from the export scene, and the link messages carry these IDs.
      return Extension.Scene.Maps.GetExportMap(map).ID;
    }

    // As MessengerTests.WaitFor, trying once a round (a Connect try is a connection) and pumping
    // the window messages meanwhile: the add-in's handlers run on this (the UI) thread.
    static void WaitFor(Func<bool> condition)
    {
      // After the first check, up to 500 more tries 10 ms apart follow, about five seconds in all,
      // before the assertion fails the test.
      bool met = condition();
      for (int i = 0; i < 500 && !met; i++)
      {
        Application.DoEvents();
        Thread.Sleep(10);
        met = condition();
      }
      Assert.True(met);
    }

    // The next message of that type the viewer received, taken from the list.
    Message Next(MessageType type)
    {
      Message message = null;
      // Found and removed under two separate locks. Only this thread removes, so the message found
      // is still there to remove.
      WaitFor(() =>
      {
        lock (_received)
          message = _received.FirstOrDefault(m => m.Type == type);
        return message != null;
      });
      lock (_received)
        _received.Remove(message);
      return message;
    }

    // The add-in answers KeepAlive on its messenger thread after handling what came before.
    void Sync()
    {
      _viewer.SendMessage(new Message(MessageType.KeepAlive));
      // The acknowledgement is taken out of the list, so it never shows up in later emptiness
      // checks.
      Next(MessageType.KeepAliveAck);
    }

    [Fact]
    public void ViewerMessagesChangeTheHostsFocusMapLayerTicksAndSelection()
    {
      _viewer.SendActiveMapChanged(MapID(_second));
      WaitFor(() => _app.Doc.FocusMap == _second);

      // Layers are addressed by GetLayerID, both in messages from the viewer and in those to it.
      _viewer.SendLayerVisibilityChanged(Export3DLayerExt.GetLayerID(_roads), false);
      WaitFor(() => !_roads.Visible);
      // The window has exactly one TreeView. Layer nodes sit one level below its top nodes and
      // carry the layer in Tag.
      TreeView toc = _app.Window.Controls.OfType<TreeView>().Single();
      WaitFor(() => toc.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Tag == _roads).Checked == false);

      SelectionChangedMessage selection = new SelectionChangedMessage();
      // Feature 1 of parcels; the selection set must then hold exactly that object ID.
      selection.AddSelectedFeature(Export3DLayerExt.GetLayerID(_parcels), 1);
      _viewer.SendMessage(selection);
      WaitFor(() => ((IFeatureSelection)_parcels).SelectionSet.Count == 1);
      IEnumIDs ids = ((IFeatureSelection)_parcels).SelectionSet.IDs;
      // Reset positions the enumerator before the first Next.
      ids.Reset();
      Assert.Equal(1, ids.Next());

      // Unlinked, the viewer's map changes are ignored; nothing was echoed back.
      _viewer.SendSettingChanged("LinkViewer", "False");
      _viewer.SendActiveMapChanged(MapID(_first));
      // Sync makes sure the map change has been handled before the focus is checked.
      Sync();
      Assert.Same(_second, _app.Doc.FocusMap);
      // The viewer's LinkViewer setting also switches the add-in's LinkWithViewer off.
      Assert.False(Extension.LinkWithViewer);
      lock (_received)
        Assert.Empty(_received);
    }

    [Fact]
    public void HostChangesReachTheViewer()
    {
      _app.Doc.SetVisible(_roads, false);
      // Hiding the layer in the host sends LayerChanged with that layer's ID and the new
      // visibility.
      LayerChangedMessage layer = new LayerChangedMessage(Next(MessageType.LayerChanged));
      Assert.Equal(Export3DLayerExt.GetLayerID(_roads), layer.LayerID);
      Assert.False(layer.Visible);

      _app.Doc.SelectAll((IFeatureLayer)_parcels);
      SelectionChangedMessage selection = new SelectionChangedMessage(Next(MessageType.SelectionChanged));
      // Selecting all of parcels reports both features, as IDs 0 and 1.
      Assert.Equal(new uint[] { 0, 1 }, selection.GetSelectedFeatures(Export3DLayerExt.GetLayerID(_parcels)));

      Extension.LinkWithViewer = false;
      // Unlinking from the host tells the viewer through a SettingChanged message and marks the
      // document dirty.
      SettingChangedMessage setting = new SettingChangedMessage(Next(MessageType.SettingChanged));
      Assert.Equal("False", setting.Value);
      Assert.True(_app.Doc.Dirty);

      // The add-in follows the focus to the second map, hears its changes, and comes back.
      _app.Doc.SetFocusMap(_second);
      Assert.Equal(MapID(_second), new ActiveMapChangedMessage(Next(MessageType.ActiveMapChanged)).ActiveMapID);
      ILayer spots = _second.Layers[0];
      _app.Doc.SetVisible(spots, false);
      Assert.Equal(Export3DLayerExt.GetLayerID(spots), new LayerChangedMessage(Next(MessageType.LayerChanged)).LayerID);
      _app.Doc.SelectAll((IFeatureLayer)spots);
      selection = new SelectionChangedMessage(Next(MessageType.SelectionChanged));
      // All five spots are reported.
      Assert.Equal(5, selection.GetSelectedFeatures(Export3DLayerExt.GetLayerID(spots)).Count);
      _app.Doc.SetFocusMap(_first);
      Assert.Equal(MapID(_first), new ActiveMapChangedMessage(Next(MessageType.ActiveMapChanged)).ActiveMapID);
    }

    [Fact]
    public void SceneIDQueryIsAnsweredOnlyWhileTheDocumentHasAScene()
    {
      _viewer.SendMessage(new Message(MessageType.QuerySceneID));
      // The answer carries the scene's SceneID.
      Assert.Equal(Extension.Scene.SceneID, new SceneIDMessage(Next(MessageType.SceneID)).SceneID);

      // A new document has no scene (nor view cone): the viewer's messages change nothing, the
      // cone is still acknowledged and the link lives on.
      _app.Doc.New();
      _viewer.SendMessage(new Message(MessageType.QuerySceneID));
      _viewer.SendActiveMapChanged(0);
      _viewer.SendLayerVisibilityChanged(1, false);
      _viewer.SendViewConeChanged(500100, 4000050, 10, 1, 0, 0, 60);
      // The acknowledgement is removed here, so the emptiness check covers only the other
      // messages.
      Next(MessageType.ViewConeAck);
      Sync();
      lock (_received)
        Assert.Empty(_received);
    }

    // The pure red pixels the foreground phase of the first map draws on a 200 x 200 bitmap.
    int ConePixels()
    {
      // The bitmap stands in for the map view: the device frame is its 200 x 200 pixels and the
      // visible bounds are the whole extent of the first map.
      using (Bitmap bitmap = new Bitmap(200, 200))
      using (Graphics graphics = Graphics.FromImage(bitmap))
      {
        DisplayTransformationClass transform = (DisplayTransformationClass)_app.Display.DisplayTransformation;
        transform.DeviceFrame = new tagRECT { right = 200, bottom = 200 };
        transform.VisibleBounds = _first.Extent;
        _app.Display.Graphics = graphics;
        _first.FireAfterDraw(_app.Display, esriViewDrawPhase.esriViewForeground);
        // Graphics is reset after drawing, so the display keeps no reference to the bitmap's
        // Graphics once it is disposed.
        _app.Display.Graphics = null;
        int count = 0;
        for (int x = 0; x < 200; x++)
          for (int y = 0; y < 200; y++)
            count += bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb() ? 1 : 0;
        return count;
      }
    }

    [Fact]
    public void ViewConeIsAcknowledgedEveryTimeAndDrawnOnceShown()
    {
      int repaints = 0;
      // Each ViewInvalidated event counts as one repaint.
      _app.ViewInvalidated += map => repaints++;
      _viewer.SendViewConeChanged(500100, 4000050, 10, 1, 0, 0, 60);
      Next(MessageType.ViewConeAck);
      // While hidden, the cone is acknowledged but neither drawn nor repainted.
      Assert.Equal(0, ConePixels());
      Assert.Equal(0, repaints);

      // Shown, a moved cone repaints the view (Win32Window included), then waits for that draw.
      Extension.ShowViewCone = true;
      _viewer.SendViewConeChanged(500150, 4000050, 10, 0, 1, 0, 60);
      Next(MessageType.ViewConeAck);
      Assert.Equal(1, repaints);
      _viewer.SendViewConeChanged(500100, 4000050, 10, 0, 1, 0, 60);
      Next(MessageType.ViewConeAck);
      // A second move before the pending draw adds no repaint.
      Assert.Equal(1, repaints);
      Assert.True(ConePixels() > 0);
      _viewer.SendViewConeChanged(500100, 4000050, 10, 0, 1, 0, 60);
      Next(MessageType.ViewConeAck);
      // After the draw, the same cone sent again causes no repaint.
      Assert.Equal(1, repaints);

      Extension.ShowViewCone = false;
      // Hidden again, nothing is drawn.
      Assert.Equal(0, ConePixels());
    }

    // The viewers this process started that run now (process id and command line).
    static Dictionary<int, string> Viewers()
    {
      Dictionary<int, string> viewers = new Dictionary<int, string>();
      string self = Process.GetCurrentProcess().Id.ToString();
      // Under /proc each all-digit directory is a running process.
      foreach (string dir in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
      {
        try
        {
          // After the last ')' of stat come the state and then the parent id. The last one is used
          // because the command name in parentheses may itself hold ')'.
          string stat = File.ReadAllText(Path.Combine(dir, "stat"));
          // cmdline separates arguments with NUL bytes. After the replace, the command ends with a
          // space, which the EndsWith checks in the launch test include.
          string command = File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ');
          // Only viewer processes whose parent is this test process count.
          if (command.Contains("S3DViewer.exe") && stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == self)
            viewers[int.Parse(Path.GetFileName(dir))] = command;
        }
        catch (IOException)
        {
        }
      }
      return viewers;
    }

    // Answers the message boxes in turn, noting their text.
    static List<string> Answer(params DialogResult[] answers)
    {
      List<string> texts = new List<string>();
      HashSet<Form> seen = new HashSet<Form>();
      // The timer ticks on the UI thread while the modal box pumps messages, so it can find and
      // answer the box.
      Timer timer = new Timer { Interval = 50 };
      timer.Tick += (s, e) =>
      {
        // Message boxes are found by their type name, and their text by a private field, both
        // through reflection.
        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible && !seen.Contains(f));
        if (box == null)
          return;
        seen.Add(box);
        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
        // The nth box gets the nth answer. Its button is found by text without the '&' mnemonic,
        // matched against the DialogResult name, such as "Yes".
        string name = answers[texts.Count - 1].ToString();
        box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == name).PerformClick();
        if (texts.Count == answers.Length)
          timer.Dispose();
      };
      timer.Start();
      // The list is returned empty and fills in as the timer answers boxes.
      return texts;
    }

    [Fact]
    public void LaunchViewerStartsTheViewerOnTheExportedSceneOrEmptyOrOffersToExport()
    {
      BaseCommand launch = (BaseCommand)_app.GetItem(LaunchViewerCommand.ProgId);
      ExportScene scene = Extension.Scene;
      try
      {
        // A missing file: the offered export (Execute on the export command) stays greyed
        // behind the licence, so it asks again.
        List<string> asked = Answer(DialogResult.Yes, DialogResult.No);
        launch.OnClick();
        // Both Yes and No lead to the same "Could not locate" prompt, so two are counted.
        Assert.Equal(2, asked.Count(t => t.StartsWith("Could not locate")));
        Assert.Empty(Viewers());

        // Exporting writes the file named by ExportFileName, so the launch now finds it.
        new SceneExporter().Export(scene);
        Assert.True(File.Exists(scene.ExportFileName));
        launch.OnClick();
        // The viewer is started with the scene's path as its only argument.
        WaitFor(() => Viewers().Values.Any(v => v.EndsWith("S3DViewer.exe " + scene.ExportFileName + " ")));

        scene.ExportFileName = "";
        asked = Answer(DialogResult.Yes);
        launch.OnClick();
        // With no export name, the prompt differs, and Yes starts the viewer with no argument.
        Assert.StartsWith("Your scene has not yet been exported", asked.Single());
        WaitFor(() => Viewers().Values.Any(v => v.EndsWith("S3DViewer.exe ")));
      }
      finally
      {
        // Every viewer this process started is killed, even when an assertion failed.
        foreach (int id in Viewers().Keys)
        {
          try
          {
            Process.GetProcessById(id).Kill();
          }
          catch (ArgumentException)
          {
            // Gone already (a viewer that found no add-in ends by itself).
          }
        }
      }
    }

    [Fact]
    public void MessageWindowListsTheViewerLogsAndTestsAndItsCommandIsTickedWhileOpen()
    {
      BaseCommand command = (BaseCommand)_app.GetItem(MessageWindowCommand.ProgId);
      command.OnClick();
      // The command is ticked while its window is open.
      Assert.True(command.Checked);
      MessengerWindow window = Application.OpenForms.OfType<MessengerWindow>().Single();
      Assert.Equal("Listening on " + Extension.Messenger.ServerPipeName, window.Text);

      // Received from the viewer, nothing sent to it yet.
      MessengerClient client = Extension.Messenger.Clients.Single();
      _viewer.SendSettingChanged("LinkViewer", "True");
      // Waits until the client has recorded a receipt, so the list row has a received time to
      // show.
      WaitFor(() => client.LastReceivedTime > DateTime.MinValue);
      ListView clients = (ListView)window.Controls["lstClients"];
      clients.Items.Clear();
      // The list is cleared and must fill again by itself, which shows the window refreshes it
      // without help.
      WaitFor(() => clients.Items.Count == 1);
      ListViewItem row = clients.Items[0];
      Assert.Equal(client.Name, row.Text);
      Assert.Equal(new[] { "Last Recieved", "Last Sent" }, clients.Columns.Cast<ColumnHeader>().Skip(1).Select(c => c.Text));
      // Both times are shown in short time format.
      Assert.Equal(client.LastReceivedTime.ToShortTimeString(), row.SubItems[1].Text);
      Assert.Equal(client.LastSentTime.ToShortTimeString(), row.SubItems[2].Text);
      Assert.NotEqual(row.SubItems[1].Text, row.SubItems[2].Text);

      ((Button)window.Controls["btnTest"]).PerformClick();
      // The Test button sends a KeepAlive to the viewer, and Next consumes it.
      Next(MessageType.KeepAlive);
      string log = window.Controls["txtLog"].Text;
      // The log prefixes each line with RECD or SENT and the message's text form.
      Assert.Contains("RECD: " + new SettingChangedMessage("LinkViewer", "True"), log);
      Assert.Contains("SENT: " + new Message(MessageType.KeepAlive), log);

      command.OnClick();
      // Clicking again closes the window and clears the tick.
      Assert.False(command.Checked);
      command.OnClick();
      Application.OpenForms.OfType<MessengerWindow>().Single().Close();
      // Closing the window directly also clears the tick.
      Assert.False(command.Checked);

      // Without a messenger the window opens and its Test button does nothing.
      using (MessengerWindow alone = new MessengerWindow(null))
      {
        alone.Show();
        ((Button)alone.Controls["btnTest"]).PerformClick();
      }
    }
  }
}
