/*
 * Runs the add-in inside a HostApplication: its extension, its scene, its per-layer settings, and
 * its commands clicked through OnClick. One test saves and reopens a document and checks that the
 * scene and layer settings come back on the newly loaded layer. One test answers the Clear Scene
 * message box No and then Yes. One test checks that a disabled extension or a missing licence
 * leaves only the help commands enabled. Message boxes are answered by a timer that finds a button
 * by its text while the box is open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using HostStandIn;
using ZalroFen.MxExtension;
using Xunit;

namespace ZalroFen.Tests
{
  /// <summary>
  /// The add-in as the stand-in host runs it (registered, extension started, a new document),
  /// behind the licence check: commands are clicked through their OnClick.
  /// </summary>
  public class HostTests : IDisposable
  {
    readonly HostApplication _app = new HostApplication();
    /// <summary>
    /// TestData.Create gives a folder holding roads.shp, and saved documents are written into it as
    /// well.
    /// </summary>
    readonly string _data = TestData.Create();

    public HostTests()
    {
      _app.Start(null);
      _app.Window = new Form();
    }

    public void Dispose()
    {
      _app.Exit();
      _app.Window.Dispose();
    }

    ZalroFenExtension Extension
    {
      get { return ZalroFenExtension.GetInstance(_app); }
    }

    ILayer AddRoads(IMap map)
    {
      return _app.Doc.AddData(map, Path.Combine(_data, "roads.shp"));
    }

    // Answers the next message box as the user would, with the button of that name.
    static void Answer(DialogResult answer)
    {
      Timer timer = new Timer { Interval = 50 };
      timer.Tick += (s, e) =>
      {
        // Matches a button whose text, with '&' mnemonics removed, equals the DialogResult name;
        // for example '&Yes' matches DialogResult.Yes.
        Button button = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>())
          .FirstOrDefault(b => b.Text.Replace("&", "") == answer.ToString());
        if (button != null)
        {
          // Disposing the timer on the first match means it answers one box only.
          timer.Dispose();
          button.PerformClick();
        }
      };
      timer.Start();
    }

    [Fact]
    public void SceneAndLayerSettingsSurviveSaveAndOpen()
    {
      ILayer roads = AddRoads(_app.Doc.FocusMap);
      ExportScene scene = Extension.CreateScene();
      scene.Author = "Surveyor";
      // Layer ID 7 and priority 3 are stored in the layer extension, which the save must persist
      // along with the layer.
      Export3DLayerExt.SetLayerID(roads, 7);
      Export3DLayerExt.GetLayerExtension(roads, false).ExportSettings = new ExportLayer(roads) { Priority = 3 };
      string document = Path.Combine(_data, "roads" + Program.DocumentExtension);
      _app.Doc.Save(document);

      // New clears the scene, so the checks after Open can only pass if the document itself
      // restores it.
      _app.Doc.New();
      Assert.Null(Extension.Scene);
      _app.Doc.Open(document);

      // The map must hold exactly one layer, and it must be a different object from roads, so it
      // came from the file.
      ILayer loaded = ((MapClass)_app.Doc.FocusMap).Layers.Single();
      Assert.NotSame(roads, loaded);
      Assert.Equal(scene.SceneID, Extension.Scene.SceneID);
      Assert.Equal("Surveyor", Extension.Scene.Author);
      Export3DLayerExt settings = Export3DLayerExt.GetLayerExtension(loaded, false);
      Assert.Equal(7u, settings.LayerID);
      Assert.Equal(3, settings.ExportSettings.Priority);
      // The reopened scene resolves ID 7 to the loaded layer.
      Assert.Same(loaded, Extension.Scene.FindLayerByID(7));

      // A document saved without a scene opens with a new one, not with the last one loaded.
      _app.Doc.New();
      string plain = Path.Combine(_data, "plain" + Program.DocumentExtension);
      _app.Doc.Save(plain);
      // Opening the scene document first means any leftover scene would carry its ID into the
      // plain document.
      _app.Doc.Open(document);
      _app.Doc.Open(plain);
      Assert.NotEqual(scene.SceneID, Extension.Scene.SceneID);
    }

    [Fact]
    public void ClearSceneAsksThenGivesNewSceneWithoutLayerSettings()
    {
      ILayer first = AddRoads(_app.Doc.FocusMap);
      ILayer second = AddRoads(_app.Doc.InsertMap());
      Export3DLayerExt.SetLayerID(first, 1);
      Export3DLayerExt.SetLayerID(second, 2);
      Guid sceneID = Extension.CreateScene().SceneID;
      // OnClick is called directly, which is the path that shows the confirmation box.
      BaseCommand clear = (BaseCommand)_app.GetItem(ClearSceneCommand.ProgId);

      // Answer must be armed before OnClick, because OnClick waits in the message box until the
      // timer clicks the button.
      Answer(DialogResult.No);
      clear.OnClick();
      Assert.Equal(sceneID, Extension.Scene.SceneID);
      Assert.Equal(1u, Export3DLayerExt.GetLayerID(first));

      Answer(DialogResult.Yes);
      clear.OnClick();
      // After Yes the scene is new, and the layer extensions are removed from both maps, including
      // the inserted second map.
      Assert.NotEqual(sceneID, Extension.Scene.SceneID);
      Assert.Null(Export3DLayerExt.GetLayerExtension(first, false));
      Assert.Null(Export3DLayerExt.GetLayerExtension(second, false));
      Assert.Null(Extension.Scene.FindLayerByID(2));
    }

    [Fact]
    public void DisabledExtensionOrMissingLicenceGreysCommandsButNotHelp()
    {
      AddRoads(_app.Doc.FocusMap);
      BaseCommand[] help = new[] { HelpContentsCommand.ProgId, HelpSearchCommand.ProgId, HelpAboutCommand.ProgId }
        .Select(id => (BaseCommand)_app.GetItem(id)).ToArray();
      // Commands holds six entries. For the two asserts below to hold together, the three help
      // commands must not be among them.
      Assert.Equal(6, _app.Commands.Count());

      // Disabling the extension greys every command in Commands, while the help commands stay
      // enabled.
      Extension.State = esriExtensionState.esriESDisabled;
      Assert.All(_app.Commands, c => Assert.False(c.Enabled));
      Assert.All(help, c => Assert.True(c.Enabled));

      Extension.State = esriExtensionState.esriESEnabled;
      // The extension is enabled again, but HasLicense is false here, so the commands stay greyed.
      Assert.False(Extension.HasLicense());
      Assert.All(_app.Commands, c => Assert.False(c.Enabled));
      Assert.All(help, c => Assert.True(c.Enabled));
    }
  }
}
