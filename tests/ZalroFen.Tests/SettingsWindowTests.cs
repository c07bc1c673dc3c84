/*
 * Drives the 3D scene settings windows (scene export settings, layer settings, texture settings
 * and the library browser) through their private fields and handlers by reflection. They run on a
 * HostApplication map holding parcels, roads, spots and dem. Modal windows are handled by When,
 * which starts a Windows Forms timer that acts on the next visible matching form while the
 * opener's modal loop runs on the same thread. When must therefore be called before the click that
 * opens the form. Every message box is closed with _answer and its text recorded in _messages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using HostStandIn;
using ZalroFen.MxExtension;
using ZalroFen.Shared;
using Xunit;

namespace ZalroFen.Tests
{
  /// <summary>
  /// The windows that 3D Scene Settings opens, on the stand-in host's maps, driven through their own
  /// handlers behind the licence check. Message boxes and dialogs are answered from a timer while
  /// their modal loop runs; the user's settings folder is a fresh folder.
  /// </summary>
  public class SettingsWindowTests : IDisposable
  {
    /// <summary>
    /// One folder serves the whole class. It is created by the field initializer, which runs before
    /// the static constructor body points XDG_CONFIG_HOME at it.
    /// </summary>
    static readonly string Config = TestFolder.Create();
    readonly HostApplication _app = new HostApplication();
    readonly string _data = TestData.Create();
    readonly IMap _map;
    readonly ILayer _parcels, _roads, _spots, _dem;
    readonly ExportScene _scene;
    /// <summary>
    /// Holds the text of each message box, in the order shown, for tests to check count and
    /// content.
    /// </summary>
    readonly List<string> _messages = new List<string>();
    /// <summary>
    /// Timers and shown windows are collected so Dispose can release them after each test.
    /// </summary>
    readonly List<Timer> _timers = new List<Timer>();
    readonly List<Form> _windows = new List<Form>();
    /// <summary>
    /// The button each message box is answered with. A test may change it before the box appears.
    /// </summary>
    DialogResult _answer = DialogResult.Yes;

    static SettingsWindowTests()
    {
      // Set once, before any instance is built, so settings are read from and written to Config.
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config);
    }

    public SettingsWindowTests()
    {
      Program.Install(AppDomain.CurrentDomain.BaseDirectory);
      _app.Start(null);
      _app.Window = new Form();
      _map = _app.Doc.FocusMap;
      _parcels = _app.Doc.AddData(_map, Path.Combine(_data, "parcels.shp"));
      _roads = _app.Doc.AddData(_map, Path.Combine(_data, "roads.shp"));
      _spots = _app.Doc.AddData(_map, Path.Combine(_data, "spots.shp"));
      _dem = _app.Doc.AddData(_map, Path.Combine(_data, "dem.asc"));
      // The scene exists before any window opens, so the windows edit this object directly.
      _scene = ZalroFenExtension.GetInstance(_app).CreateScene();
      // Message boxes are answered with _answer (or closed) and their text kept.
      When(f => f.GetType().Name == "MessageBoxForm", f =>
      {
        // The box text is read from the private msgbox_text field of the form type named
        // MessageBoxForm.
        _messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
        // Setting DialogResult and then closing ends the box's modal loop with that answer.
        f.DialogResult = _answer;
        f.Close();
      }, true);
    }

    public void Dispose()
    {
      _timers.ForEach(t => t.Dispose());
      _windows.ForEach(w => w.Dispose());
      _app.Exit();
      _app.Window.Dispose();
    }

    // Runs the action on the next shown form that matches (every one when repeat), from a timer.
    void When(Func<Form, bool> match, Action<Form> action, bool repeat = false)
    {
      // 50 ms ticks are handled by whatever message loop is running, including a modal one,
      // because these timers fire on the UI thread.
      Timer timer = new Timer { Interval = 50 };
      timer.Tick += (s, e) =>
      {
        // Only visible forms count, so a form that is created but not yet shown is picked up on a
        // later tick.
        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
        if (form != null)
        {
          // The timer is set before the action runs, so a one-shot timer cannot fire again while
          // the action waits in a nested modal loop; a repeating timer stays enabled.
          timer.Enabled = repeat;
          action(form);
        }
      };
      _timers.Add(timer);
      timer.Start();
    }

    void When<T>(Action<T> action) where T : Form
    {
      // One-shot use of When for the first visible form of type T.
      When(f => f is T, f => action((T)f));
    }

    T Show<T>(T window) where T : Form
    {
      // The list lets Dispose release the window. DoEvents processes queued messages, such as
      // Shown, before the test reads the controls.
      _windows.Add(window);
      window.Show();
      Application.DoEvents();
      return window;
    }

    static T Get<T>(object window, string field)
    {
      // Reads a private instance field by name. A wrong name makes GetField return null, which
      // fails here.
      return (T)window.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }

    static void Click(object window, string handler)
    {
      // Calls a private event handler with a null sender and empty event args.
      window.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
    }

    static void Select(ComboBox combo, string text)
    {
      // First throws if no item's ToString equals the text.
      combo.SelectedItem = combo.Items.Cast<object>().First(i => i.ToString() == text);
    }

    static void Select(ListView list, string text)
    {
      foreach (ListViewItem item in list.Items)
      {
        // Selects the matching item and deselects every other item.
        item.Selected = item.Text == text;
      }
    }

    static string[] Texts(ListView list)
    {
      return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }

    // Picks the named item of a library folder in the library browser when it opens.
    void Pick(string folder, string item)
    {
      When<LibraryBrowserWindow>(b =>
      {
        // Walks Library, then the named folder, then the item, and presses Open.
        TreeNode library = Get<TreeView>(b, "Tree").Nodes.Cast<TreeNode>().First(n => n.Text == "Library");
        Get<TreeView>(b, "Tree").SelectedNode = library.Nodes.Cast<TreeNode>().First(n => n.Text == folder);
        Select(Get<ListView>(b, "lstFolder"), item);
        Click(b, "btnOpen_Click");
      });
    }

    LayerSettingsWindow LayerWindow(ILayer layer, ExportLayer settings = null)
    {
      // As ExportSettingsWindow.EditLayerProperties makes it.
      LayerSettingsWindow window = new LayerSettingsWindow(_app) { Layer = layer };
      // Settings are applied after Layer, and only when given. Otherwise the window starts from
      // the layer alone, which adds a layer extension.
      if (settings != null)
      {
        window.LayerSettings = settings;
      }
      return Show(window);
    }

    [Fact]
    public void SettingsCommandOpensTheSceneWindowOnTheDocumentsLayers()
    {
      BaseCommand command = (BaseCommand)_app.GetItem(SettingsCommand.ProgId);
      string[] layers = null, terrains = null;
      bool preview = false;
      When<ExportSettingsWindow>(w =>
      {
        layers = Texts(Get<ListView>(w, "lstLayers"));
        terrains = Get<ComboBox>(w, "cboTerrainLayer").Items.Cast<object>().Select(i => i.ToString()).ToArray();
        preview = Get<PictureBox>(w, "pctSkyFront").Image != null;
        w.Close();
      });
      // Enabled is false here, but OnClick is called directly and still opens the window.
      Assert.False(command.Enabled);
      // OnClick waits until the When handler closes the window, so the values are captured inside
      // that handler.
      command.OnClick();

      // Order is not asserted, so both lists are sorted ordinally first.
      Assert.Equal(new[] { "dem", "parcels", "roads", "spots" }, layers.OrderBy(n => n, StringComparer.Ordinal));
      // parcels is not offered as terrain, while dem, roads, spots and '(no terrain)' are.
      Assert.Equal(new[] { "(no terrain)", "dem", "roads", "spots" }, terrains.OrderBy(n => n, StringComparer.Ordinal));
      Assert.True(preview);
      // Opening the window marks the focus map for export.
      Assert.True(_scene.Maps.GetExportMap(_map).Export);
    }

    [Fact]
    public void ApplyWritesTheSceneAndTheStagedLayerSettings()
    {
      // roads gets scene settings up front, so deleting them has something to remove.
      _scene.SetExportLayer(_roads, new ExportLayer(_roads));
      ExportSettingsWindow w = Show(new ExportSettingsWindow(ZalroFenExtension.GetInstance(_app), _scene));
      Get<TextBox>(w, "txtExportPath").Text = Path.Combine(_data, "out.scene");
      Get<TextBox>(w, "txtAuthor").Text = "Surveyor";
      Select(Get<ComboBox>(w, "cboTerrainLayer"), "dem");
      Get<CheckBox>(w, "chkClipToTerrain").Checked = true;
      Get<CheckBox>(w, "chkCopyData").Checked = true;
      Select(Get<ListView>(w, "lstLayers"), "parcels");
      // Armed before btnLayerProperties_Click, which opens the layer window for the selected
      // parcels.
      When<LayerSettingsWindow>(l =>
      {
        Get<RadioButton>(l, "rdoTopFlat").Checked = true;
        Get<NumericUpDown>(l, "udTopHeight").Value = 9;
        Click(l, "btnOK_Click");
      });
      Click(w, "btnLayerProperties_Click");
      Select(Get<ListView>(w, "lstLayers"), "roads");
      // Delete asks first, and the default _answer, Yes, confirms it.
      Click(w, "btnDeleteLayerSettings_Click");
      // Before Apply nothing reaches the layer or the scene: the delete and the copy-data box are
      // only staged.
      Assert.NotNull(Export3DLayerExt.GetLayerExtension(_roads, false));
      Assert.False(_scene.CopyData);

      Click(w, "btnApply_Click");
      // A change made after Apply must not reach the scene, so the asserts below still see the
      // applied value.
      Get<CheckBox>(w, "chkClipToTerrain").Checked = false;

      Assert.Equal(Path.Combine(_data, "out.scene"), _scene.ExportFileName);
      Assert.Equal("Surveyor", _scene.Author);
      Assert.Same(_dem, _scene.Maps.GetExportMap(_map).TerrainLayer);
      Assert.True(_scene.Maps.GetExportMap(_map).ClipToTerrain);
      Assert.True(_scene.CopyData);
      ExportLayer parcels = _scene.GetExportLayer(_parcels, false);
      Assert.Equal(ExportSurfaceType.Flat, parcels.Settings.Top.Surface);
      Assert.Equal(9, parcels.Settings.Top.Height);
      Assert.Null(Export3DLayerExt.GetLayerExtension(_roads, false));
      // The delete confirmation is the only message box shown.
      Assert.Contains("delete the 3D Scene settings", _messages.Single());
    }

    [Fact]
    public void ApplyNeedsAPathInAnExistingFolderAndAHeightField()
    {
      ExportSettingsWindow w = Show(new ExportSettingsWindow(ZalroFenExtension.GetInstance(_app), _scene));
      // With spots chosen as terrain, a height field is required, as the third message shows.
      Select(Get<ComboBox>(w, "cboTerrainLayer"), "spots");
      // There are three Apply attempts: an empty path, a path in a missing folder, and a good path
      // with no height field. Each is refused with one message.
      foreach (string path in new[] { "", Path.Combine(_data, "missing", "out.scene"), Path.Combine(_data, "out.scene") })
      {
        Get<TextBox>(w, "txtExportPath").Text = path;
        Click(w, "btnApply_Click");
      }
      // No attempt was accepted, so ExportFileName keeps its starting value.
      Assert.Equal("", _scene.ExportFileName);
      Assert.Equal(3, _messages.Count);
      Assert.StartsWith("Please provide a path", _messages[0]);
      // The second message ends with the missing folder's path.
      Assert.EndsWith(Path.Combine(_data, "missing"), _messages[1]);
      Assert.Equal("Please select a height field.", _messages[2]);

      Select(Get<ComboBox>(w, "cboHeightField"), "ELEV");
      // OK runs the same checks, and now all of them pass.
      Click(w, "btnOK_Click");
      Assert.Equal(Path.Combine(_data, "out.scene"), _scene.ExportFileName);
      Assert.Equal("ELEV", _scene.Maps.GetExportMap(_map).TerrainHeightField);
    }

    [Fact]
    public void ValueBasedLayerTakesEveryValueOfItsField()
    {
      LayerSettingsWindow l = LayerWindow(_parcels);
      RadioButton value = Get<RadioButton>(l, "rdoSubValue");
      value.Checked = true;
      // Draws the checked value button to a bitmap. Pixel (2,2) must be LightSkyBlue.
      Bitmap bitmap = new Bitmap(value.Width, value.Height);
      value.DrawToBitmap(bitmap, new Rectangle(Point.Empty, value.Size));
      Assert.Equal(Color.LightSkyBlue.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());
      Select(Get<ComboBox>(l, "cboFieldMapField"), "NAME");
      // Adds one entry per value of the NAME field, including alpha and beta.
      Click(l, "btnAddAllFieldMapItems_Click");
      // Adds a further entry, which gives the first key in the sorted list asserted below.
      Click(l, "btnNewFieldMapItem_Click");
      // Side settings stop being shared, so the side height field set next belongs to alpha only.
      Get<CheckBox>(l, "chkSharedSideSettings").Checked = false;
      Select(Get<ListView>(l, "lstFieldMapValues"), "alpha");
      Get<RadioButton>(l, "rdoSideHeightField").Checked = true;
      Select(Get<ComboBox>(l, "cboSideHeightField"), "CODE");
      // Moves to beta before its top settings are unshared.
      Select(Get<ListView>(l, "lstFieldMapValues"), "beta");
      CheckBox shared = Get<CheckBox>(l, "chkSharedTopSettings");
      shared.Checked = false;
      // Turning sharing back on asks a question; answering No leaves SharedTopSettings false.
      _answer = DialogResult.No;
      shared.Checked = true;
      Click(l, "btnOK_Click");

      Assert.Equal(ExportType.FieldMap, l.LayerSettings.ExportType);
      Assert.Equal("NAME", l.LayerSettings.SettingsMapField);
      Assert.False(l.LayerSettings.SharedTopSettings);
      // beta keeps its own side settings, so alpha's CODE field does not reach it.
      Assert.NotEqual("CODE", l.LayerSettings.SettingsMap["beta"].Sides.HeightField);
      Assert.Equal(new[] { "", ExportLayer.AllOtherValues, "alpha", "beta" }, l.LayerSettings.SettingsMap.Keys.Cast<object>().Select(Convert.ToString).OrderBy(k => k));
    }

    [Fact]
    public void LayerWindowAsksForAModelAttributeAndDropsSettingsItAddedWhenClosed()
    {
      LayerSettingsWindow l = LayerWindow(_spots);
      // Opening the window alone adds a layer extension to spots.
      Assert.NotNull(Export3DLayerExt.GetLayerExtension(_spots, false));
      Get<RadioButton>(l, "rdoSubModelAttribute").Checked = true;
      Click(l, "btnOK_Click");
      Assert.Equal("Please select a model attribute.", _messages.Single());
      // OK fails validation without a model attribute, so LayerSettings stays null.
      Assert.Null(l.LayerSettings);

      l.Close();
      // Closing without a successful OK removes the extension the window added.
      Assert.Null(Export3DLayerExt.GetLayerExtension(_spots, false));
    }

    [Fact]
    public void FieldChoicesTakeTheFieldTheirListShows()
    {
      LayerSettingsWindow roads = LayerWindow(_roads);
      // Choosing the width-field option without picking a field takes the field its list shows,
      // WIDTH for roads, for both top and sides.
      Get<RadioButton>(roads, "rdoTopWidthField").Checked = true;
      Click(roads, "btnOK_Click");
      LayerSettingsWindow spots = LayerWindow(_spots);
      // For spots, both scale and offset take ELEV, the field their lists show.
      Get<RadioButton>(spots, "rdoModelScaleField").Checked = true;
      Get<RadioButton>(spots, "rdoModelOffsetField").Checked = true;
      Click(spots, "btnOK_Click");

      Assert.Equal("WIDTH", roads.LayerSettings.Settings.Top.WidthField);
      Assert.Equal("WIDTH", roads.LayerSettings.Settings.Sides.WidthField);
      Assert.Equal("ELEV", spots.LayerSettings.Settings.ModelScaleField);
      Assert.Equal("ELEV", spots.LayerSettings.Settings.ModelOffset.ZField);
    }

    [Fact]
    public void LibraryTextureWithItsMappingAndLibraryModelReachTheSettings()
    {
      LayerSettingsWindow l = LayerWindow(_parcels);
      Get<RadioButton>(l, "rdoTopTex").Checked = true;
      // Pick arms the browser handler before the browse click opens the browser.
      Pick("Materials", "ScrollingBrick");
      Click(l, "btnTopBrowseTexLib_Click");
      Assert.NotNull(Get<PictureBox>(l, "pctTopTexPreview").Image);
      When<TextureSettingsWindow>(t =>
      {
        Get<RadioButton>(t, "rdoHTile").Checked = true;
        Get<NumericUpDown>(t, "udWidth").Value = 3;
        // Index 1 of the units list gives Meters, as asserted below.
        Get<ComboBox>(t, "cboUnits").SelectedIndex = 1;
        Click(t, "btnOK_Click");
      });
      Click(l, "btnTopTexDetails_Click");
      Click(l, "btnOK_Click");
      LayerSettingsWindow spots = LayerWindow(_spots);
      Pick("Models", "Tree.dae");
      Click(spots, "btnBrowseModelFile_Click");
      Click(spots, "btnOK_Click");

      ExportMaterial top = l.LayerSettings.Settings.Top.Material;
      Assert.Equal(ExportMaterialType.Texture, top.MaterialType);
      // The picked ScrollingBrick is stored under the name ScrollingBrick.template.
      Assert.Equal("ScrollingBrick.template", top.LibraryMaterial.Name);
      Assert.Equal(ExportTextureMode.Tile, top.TextureSettings.XScaleMode);
      Assert.Equal(3, top.TextureSettings.Width);
      Assert.Equal(ExportTextureUnit.Meters, top.TextureSettings.Unit);
      // ModelFile holds a library path, which GetFullPath resolves under LibraryRoot.
      Assert.Equal(Path.Combine(FixedSettings.LibraryRoot, "Models", "Tree.dae"), Library.GetFullPath(spots.LayerSettings.Settings.ModelFile));
      Assert.NotNull(Get<PictureBox>(spots, "pctModelPreview").Image);
    }

    [Fact]
    public void LibraryBrowserShowsBackgroundsAsEnvironmentsAndKeepsFavoritesAndRecentItems()
    {
      string[] backgrounds = null, materials = null;
      // This first browse adds the Models folder and the Mountains environment to favorites, then
      // opens Mountains.
      When<LibraryBrowserWindow>(b =>
      {
        TreeView tree = Get<TreeView>(b, "Tree");
        TreeNode library = tree.Nodes.Cast<TreeNode>().First(n => n.Text == "Library");
        tree.SelectedNode = library.Nodes.Cast<TreeNode>().First(n => n.Text == "Models");
        Click(b, "mnuFolderAddToFavorites_Click");
        // The environments node is found by its node type, not by its text.
        tree.SelectedNode = library.Nodes.Cast<TreeNode>().First(n => ((NodeInfo)n.Tag).Type == NodeType.Environments);
        backgrounds = Texts(Get<ListView>(b, "lstFolder"));
        Select(Get<ListView>(b, "lstFolder"), "Mountains");
        Click(b, "mnuAddToFavorites_Click");
        Click(b, "btnOpen_Click");
      });
      // Show returns the picked items once the handler presses Open.
      List<LibraryItem> chosen = LibraryBrowserWindow.Show(null, "Select Skybox", LibraryBrowseType.Environments, LibraryBrowseOptions.Default);
      When<LibraryBrowserWindow>(b =>
      {
        Get<TreeView>(b, "Tree").SelectedNode = Get<TreeView>(b, "Tree").Nodes.Cast<TreeNode>().First(n => n.Text == "Recent");
        materials = Texts(Get<ListView>(b, "lstFolder"));
        b.Close();
      });
      // A materials browse lists Recent, and Mountains, an environment, must not appear there.
      LibraryBrowserWindow.Show(null, "Select Material", LibraryBrowseType.Materials, LibraryBrowseOptions.None);

      Assert.Equal(new[] { "Mountains" }, backgrounds);
      Assert.Equal(0.5, ((LibraryEnvironment)chosen.Single()).CameraOffset);
      Assert.DoesNotContain("Mountains", materials);
      // Clearing the in-memory lists and reloading them shows that favorites and recent items were
      // written to the settings folder.
      Library.Favorites.Clear();
      Library.Recent.Clear();
      Library.LoadSettings();
      Assert.Contains(Library.Favorites, i => i.ItemType == LibraryItemType.Folder && i.Name == "Models");
      Assert.Contains(Library.Favorites, i => i is LibraryEnvironment && i.Name == "Mountains");
      // The latest pick is first in Recent.
      Assert.Equal("Mountains", Library.Recent.First().Name);
    }

    [Fact]
    public void BackgroundBrowserOpensOnTheBackgrounds()
    {
      ExportSettingsWindow w = Show(new ExportSettingsWindow(ZalroFenExtension.GetInstance(_app), _scene));
      // A materials browse with StartMaterials is opened and closed first. The skybox browse that
      // follows must still open on the backgrounds.
      When<LibraryBrowserWindow>(b => b.Close());
      LibraryBrowserWindow.Show(null, "Select Material", LibraryBrowseType.Materials, LibraryBrowseOptions.StartMaterials);
      string[] shown = null;
      When<LibraryBrowserWindow>(b =>
      {
        shown = Texts(Get<ListView>(b, "lstFolder"));
        Select(Get<ListView>(b, "lstFolder"), "Mountains");
        Click(b, "btnOpen_Click");
      });
      Click(w, "btnBrowseSkybox_Click");

      Assert.Equal(new[] { "Mountains" }, shown);
      // The chosen background's name is written into the skybox box.
      Assert.Equal("Mountains", Get<TextBox>(w, "txtSkybox").Text);
    }

    [Fact]
    public void LockedTextureKeepsItsImagesShape()
    {
      string image = Path.Combine(_data, "wide.png");
      // A 16 by 8 image gives a 2:1 width to height ratio.
      new Bitmap(16, 8).Save(image, ImageFormat.Png);
      ExportMaterial material = new ExportMaterial { MaterialType = ExportMaterialType.Texture, LibraryMaterial = new LibraryMaterial(image) };
      material.TextureSettings.Width = 300;
      TextureSettingsWindow t = Show(new TextureSettingsWindow { Material = material });
      // Locking the ratio derives the height from the width: 300 / 2 = 150.
      Get<CheckBox>(t, "chkLockRatio").Checked = true;
      Assert.Equal(150, t.Material.TextureSettings.Height);
      Get<NumericUpDown>(t, "udWidth").Value = 10;

      // With the lock on, width 10 gives height 10 / 2 = 5.
      Assert.Equal(5, t.Material.TextureSettings.Height);
    }

    [Fact]
    public void EachTemplateThumbnailIsDrawnInItsOwnRow()
    {
      string file = Path.Combine(_data, "Plain.xml");
      // Saves a template from default parcels settings, so the list holds at least two rows.
      new LayerTemplate(new ExportLayer(_parcels), "").Save(file);
      ListView templates = Get<ListView>(LayerWindow(_parcels, new ExportLayer(_parcels) { ExportType = ExportType.Template, Template = file }), "lstTemplates");
      ListViewItem second = templates.Items[1];
      // The row is deselected before it is drawn.
      second.Selected = false;
      Bitmap bitmap = new Bitmap(templates.Width, templates.Height);
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        // Calls the owner-draw handler directly for the second row's first sub-item, drawing into
        // a fresh transparent bitmap.
        DrawListViewSubItemEventArgs e = new DrawListViewSubItemEventArgs(g, second.Bounds, second, second.SubItems[0], 1, 0, templates.Columns[0], 0);
        templates.FindForm().GetType().GetMethod("lstTemplates_DrawSubItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(templates.FindForm(), new object[] { templates, e });
      }

      Rectangle row = second.SubItems[0].Bounds;
      // Pixel (1,1) stays transparent, so nothing was drawn at the top of the list. The row's own
      // top-left pixel must match the thumbnail's, so the image landed in the second row.
      Assert.Equal(0, bitmap.GetPixel(1, 1).A);
      Assert.Equal(((Bitmap)((LayerTemplate)second.Tag).Thumbnail).GetPixel(1, 1), bitmap.GetPixel(row.X + 1, row.Y + 1));
    }

    [Fact]
    public void SavedTemplateIsListedChosenLoadedAtExportAndCustomised()
    {
      // The file goes into the user library's Polygon template folder.
      string file = Path.Combine(FixedSettings.UserLibraryRoot, "LayerTemplates", "Polygon", "Tall.xml");
      LayerSettingsWindow l = LayerWindow(_parcels);
      Get<RadioButton>(l, "rdoTopFlat").Checked = true;
      Get<NumericUpDown>(l, "udTopHeight").Value = 5;
      // Answers the Save As dialog by typing the path into its editable combo box and clicking
      // Save.
      When(f => f.Text == "Save As", d =>
      {
        d.Controls.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = file;
        d.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
      });
      Click(l, "btnSaveTemplate_Click");
      l.Close();

      LayerSettingsWindow chosen = LayerWindow(_parcels);
      ListView templates = Get<ListView>(chosen, "lstTemplates");
      // The saved template is listed next to the shipped Building template.
      Assert.Equal(new[] { "Building", "Tall" }, Texts(templates).OrderBy(n => n));
      Get<RadioButton>(chosen, "rdoSubTemplate").Checked = true;
      Select(templates, "Tall");
      Click(chosen, "btnOK_Click");
      Assert.Equal(ExportType.Template, chosen.LayerSettings.ExportType);
      Assert.Equal(file, chosen.LayerSettings.Template);
      // The template file holds the top height of 5 set above.
      Assert.Equal(5, Library.LoadTemplate(chosen.LayerSettings.Template).Settings.Settings.Top.Height);

      LayerSettingsWindow customised = LayerWindow(_parcels, chosen.LayerSettings);
      // Customising switches the window to single settings filled from the template.
      Click(customised, "btnCustomizeTemplate_Click");
      Assert.True(Get<RadioButton>(customised, "rdoSubSingle").Checked);
      Assert.Equal(5, Get<NumericUpDown>(customised, "udTopHeight").Value);
    }

    [Fact]
    public void ShippedTemplateGivesTheLayerItsSettingsAndResourcesAtExport()
    {
      _scene.ExportFileName = Path.Combine(_data, "out.scene");
      // CopyResources asks the export to put referenced files, such as the template's texture,
      // into the package.
      _scene.CopyResources = true;
      _scene.Maps.AddExportMap(_map);
      ExportLayer parcels = _scene.GetExportLayer(_parcels, true);
      parcels.Export = true;
      parcels.ExportType = ExportType.Template;
      // The template path is stored as a library path, as GetLibraryPath returns it.
      parcels.Template = Library.GetLibraryPath(Path.Combine(FixedSettings.LibraryRoot, "LayerTemplates", "Polygon", "Building.xml"));

      ((BaseCommand)_app.GetItem(ExportCommand.ProgId)).OnClick();

      // The export writes a package, and its scene.xml lists the one exported layer.
      ScenePackage package = new ScenePackage(_scene.ExportFileName);
      package.Open();
      SceneFile file = new SceneFile();
      file.Load(package.GetFile("scene.xml"));
      SceneFileLayer layer = file.Maps[0].Layers.Cast<SceneFileLayer>().Single();
      // The layer's first model file is named from its ModelFilePrefix followed by _00000000.dae.
      Assert.True(package.HasFile(layer.ModelFilePrefix + "_00000000.dae"));
      // Brick.jpg must be packed with the layer.
      Assert.True(package.HasFile("Brick.jpg"));
      package.Close();
    }

    [Fact]
    public void TemplateFromAnotherFolderIsListedAgainWhenReopened()
    {
      // A folder outside the library, with a space in its name.
      string file = Path.Combine(Directory.CreateDirectory(Path.Combine(_data, "Kept Templates")).FullName, "Tower.xml");
      ExportLayer tower = new ExportLayer(_parcels);
      tower.Settings.Top.Height = 30;
      new LayerTemplate(tower, "").Save(file);

      // The window opens on a template setting whose file lies outside the listed folders.
      LayerSettingsWindow l = LayerWindow(_parcels, new ExportLayer(_parcels) { ExportType = ExportType.Template, Template = file });

      Assert.True(Get<RadioButton>(l, "rdoSubTemplate").Checked);
      // That template is added to the list and is the only selected item.
      Assert.Equal(new[] { "Tower" }, Get<ListView>(l, "lstTemplates").SelectedItems.Cast<ListViewItem>().Select(i => i.Text));
    }
  }
}
