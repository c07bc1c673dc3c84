using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using HostStandIn;
using ZalroFen.MxExtension;
using ZalroFen.Shared;
using Xunit;

namespace ZalroFen.Tests
{
  /// <summary>
  /// Export Now and Export Selected as the stand-in host runs them, clicked through OnClick behind
  /// the licence check, on the test data in one map with layer settings and a flat terrain.
  /// </summary>
  public class ExportTests : IDisposable
  {
    readonly HostApplication _app = new HostApplication();
    readonly string _data = TestData.Create();
    readonly IMap _map;
    readonly ExportScene _scene;
    readonly ExportMap _exportMap;
    readonly ILayer _parcels, _roads, _spots, _dem;

    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own host, map and scene.
    /// Layers are added in the order parcels, roads, spots, dem, which is the order in which the
    /// package layer lists are checked.
    /// </summary>
    public ExportTests()
    {
      Program.Install(AppDomain.CurrentDomain.BaseDirectory);
      _app.Start(null);
      _app.Window = new Form();
      _map = _app.Doc.FocusMap;
      _parcels = Add("parcels.shp");
      _roads = Add("roads.shp");
      _spots = Add("spots.shp");
      _dem = Add("dem.asc");
      _scene = ZalroFenExtension.GetInstance(_app).CreateScene();
      _exportMap = _scene.Maps.AddExportMap(_map);
      // The out folder is not created here. The Export Selected test relies on it being missing at
      // first.
      _scene.ExportFileName = Path.Combine(_data, "out", "test.scene");
    }

    public void Dispose()
    {
      _app.Exit();
      _app.Window.Dispose();
    }

    ILayer Add(string data)
    {
      return _app.Doc.AddData(_map, Path.Combine(_data, data));
    }

    ExportLayer Settings(ILayer layer)
    {
      // Fetches the layer's export settings with true, as is done for layers that have just been
      // added, and turns Export on. In these tests only layers set up through this helper appear
      // in the package.
      ExportLayer settings = _scene.GetExportLayer(layer, true);
      settings.Export = true;
      return settings;
    }

    static string InLibrary(params string[] path)
    {
      return Library.GetLibraryPath(Path.Combine(new[] { FixedSettings.LibraryRoot }.Concat(path).ToArray()));
    }

    // A 40 x 20 image, red in its west half and blue in its east half, with its world file over
    // 200 x 100 m of the test area.
    string Photo()
    {
      using (Bitmap image = new Bitmap(40, 20))
      {
        using (Graphics g = Graphics.FromImage(image))
        {
          g.Clear(Color.Red);
          g.FillRectangle(Brushes.Blue, 20, 0, 20, 20);
        }
        image.Save(Path.Combine(_data, "photo.png"), ImageFormat.Png);
      }
      // World-file lines: 5 m per pixel in x, no rotation, -5 m per pixel in y, and the centre of
      // the top-left pixel. The centre 500002.5 is half a pixel from the 500000 edge, so the 40 x
      // 20 pixels span 500000 to 500200 east and 4000000 to 4000100 north.
      File.WriteAllText(Path.Combine(_data, "photo.pgw"), "5\n0\n0\n-5\n500002.5\n4000097.5\n");
      File.WriteAllText(Path.Combine(_data, "photo.prj"), TestData.Utm);
      return "photo.png";
    }

    // Clicks a command as the host would once enabled, answering its message boxes.
    List<string> Click(ESRI.ArcGIS.ADF.BaseClasses.BaseCommand command, Func<Form, string, string> answer = null)
    {
      // OnCreate gives the command the host before OnClick, as the host does. The driver is
      // started first so dialogs that open during OnClick are answered from its thread; leaving
      // the using block stops that thread.
      command.OnCreate(_app);
      using (DialogDriver driver = new DialogDriver(answer))
      {
        command.OnClick();
        return driver.Messages;
      }
    }

    ScenePackage OpenPackage(out SceneFile file)
    {
      // The caller must close the returned package.
      ScenePackage package = new ScenePackage(_scene.ExportFileName);
      package.Open();
      file = new SceneFile();
      file.Load(package.GetFile("scene.xml"));
      return package;
    }

    static double[,] HeightMap(ScenePackage package, string name)
    {
      // Layout: the tag HMF8, Int32 columns, Int32 rows, a double asserted to be 0, then rows x
      // columns doubles row by row, indexed here as [row, col].
      BinaryReader reader = new BinaryReader(package.GetFile(name));
      Assert.Equal("HMF8", new string(reader.ReadChars(4)));
      int columns = reader.ReadInt32(), rows = reader.ReadInt32();
      Assert.Equal(0, reader.ReadDouble());
      double[,] z = new double[rows, columns];
      for (int row = 0; row < rows; row++)
        for (int col = 0; col < columns; col++)
          z[row, col] = reader.ReadDouble();
      return z;
    }

    static XDocument Xml(ScenePackage package, string name)
    {
      return XDocument.Load(package.GetFile(name));
    }

    // The distinct (x, y, z) positions of a COLLADA model's mesh.
    static HashSet<Tuple<double, double, double>> Positions(XDocument dae)
    {
      // Takes the first float_array in the document as x y z triples. x and y are rounded to 3
      // places while z stays exact, and the set drops vertices that faces share.
      double[] v = dae.Descendants().First(e => e.Name.LocalName == "float_array").Value
        .Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();
      return new HashSet<Tuple<double, double, double>>(System.Linq.Enumerable.Range(0, v.Length / 3)
        .Select(i => Tuple.Create(Math.Round(v[3 * i], 3), Math.Round(v[3 * i + 1], 3), v[3 * i + 2])));
    }

    static string Text(ScenePackage package, string name)
    {
      return new StreamReader(package.GetFile(name)).ReadToEnd();
    }

    [Fact]
    public void ExportNowWritesModelsImagesAndScriptMaterialsThatSceneFileReadsBack()
    {
      _scene.Author = "Surveyor";
      ExportLayer parcels = Settings(_parcels);
      parcels.Settings.Top.Surface = ExportSurfaceType.Flat;
      parcels.Settings.Top.UseHeightField = true;
      parcels.Settings.Top.HeightField = "HEIGHT";
      parcels.Settings.Top.Material.Color = Color.Red;
      parcels.Settings.Sides.Export = true;
      parcels.Settings.Sides.Surface = ExportSurfaceType.JoinToTop;
      ExportLayer roads = Settings(_roads);
      roads.Settings.Top.Height = 1;
      roads.Settings.Top.UseWidthField = true;
      roads.Settings.Top.WidthField = "WIDTH";
      roads.Settings.Top.Material.MaterialType = ExportMaterialType.Texture;
      roads.Settings.Top.Material.LibraryMaterial = new LibraryMaterial(InLibrary("Materials", "ScrollingBrick.template"));
      roads.Settings.Top.Material.GetThumbnail(16, 16); // as the layer settings window shows it
      ExportLayer spots = Settings(_spots);
      spots.Settings.ModelFile = InLibrary("Models", "Tree.dae");
      spots.Settings.ModelScale = 2;
      spots.Settings.ModelOrientation = 90;
      spots.Settings.ModelOffset.Z = 1;
      ExportLayer dem = Settings(_dem);
      dem.ImageType = ExportImageType.Screenshot;
      dem.UseRasterSize = false;
      dem.ImageSize = new Size(60, 40);
      ExportLayer photo = Settings(Add(Photo()));
      photo.ImageType = ExportImageType.Copy;
      photo.UseRasterSize = false;
      photo.ImageSize = new Size(16, 8);
      // The same photo is added twice more. "reference" is only pointed at by name, and "copy"
      // keeps its own 40 x 20 size because UseRasterSize is left on.
      ILayer referenced = Add("photo.png");
      referenced.Name = "reference";
      Settings(referenced).ImageType = ExportImageType.Reference;
      ILayer copied = Add("photo.png");
      copied.Name = "copy";
      Settings(copied).ImageType = ExportImageType.Copy;

      // No message box at all is expected during a plain Export Now.
      Assert.Empty(Click(new ExportCommand()));

      SceneFile file;
      ScenePackage package = OpenPackage(out file);
      Assert.Equal(_scene.SceneID, file.ID);
      Assert.Equal("Surveyor", file.Author);
      Assert.Equal("3D Scene created from Untitled.", file.Description);
      Assert.Equal(500300, file.Extent.XMax, 6);
      Assert.Equal("Mountains", file.Background);
      Assert.Equal(0.5f, file.BackgroundOffset);
      SceneFileMap map = file.Maps.Cast<SceneFileMap>().Single();
      Assert.Equal("meters", map.Units);
      // A map with no terrain layer gets a flat 2 x 2 grid of zeros.
      Assert.Equal(new double[,] { { 0, 0 }, { 0, 0 } }, HeightMap(package, map.Terrain.HeightMapFile));
      Assert.Equal(4000200, map.Terrain.Extent.YMax, 6);
      SceneFileLayer[] layers = map.Layers.Cast<SceneFileLayer>().ToArray();
      Assert.Equal(new[] { "parcels", "roads", "spots", "dem", "photo", "reference", "copy" }, layers.Select(l => l.Name));
      Assert.Equal(new[] { SceneFileLayerType.Extruded, SceneFileLayerType.Extruded, SceneFileLayerType.ModelPoints, SceneFileLayerType.Image },
        layers.Take(4).Select(l => l.LayerType).ToArray());
      Assert.True(layers[0].CastsShadows);
      Assert.Equal(Path.Combine(_data, "parcels.shp"), layers[0].SourcePath);
      Assert.Equal(12.5, layers[0].Extent.ZMax);

      // Parcel beta (OID 1): a 50 m square raised 7 m by its HEIGHT field, with walls to the ground.
      HashSet<Tuple<double, double, double>> expected = new HashSet<Tuple<double, double, double>>(
        from z in new[] { 0.0, 7.0 } from x in new[] { 500200.0, 500250.0 } from y in new[] { 4000000.0, 4000050.0 } select Tuple.Create(x, y, z));
      // Each feature gets its own model, named by the layer prefix and its OID in eight digits.
      // The OID 0 model carries the red top as the colour 1 0 0 1.
      Assert.Equal(expected, Positions(Xml(package, layers[0].ModelFilePrefix + "_00000001.dae")));
      Assert.True(package.HasFile(layers[0].ModelFilePrefix + "_00000000.dae"));
      Assert.Contains("1 0 0 1", Xml(package, layers[0].ModelFilePrefix + "_00000000.dae").ToString());
      // The road's extent spans 4 m north to south, its WIDTH value.
      Assert.Equal(4, layers[1].Extent.YMax - layers[1].Extent.YMin, 6);
      string script = Text(package, layers[1].Materials.Cast<SceneFileMaterial>().Single().ScriptFile);
      Assert.Contains("material Layers_roads_0_Top", script);
      Assert.Contains("texture Brick.jpg", script);

      XDocument tree = Xml(package, layers[2].ModelFilePrefix + "_00000004.dae");
      Assert.Equal(Tuple.Create(500150.0, 4000050.0, 0.0), Positions(tree).Single());
      Assert.EndsWith("Tree.dae", tree.Descendants().First(e => e.Name.LocalName == "init_from").Value);
      string matrix = tree.Descendants().First(e => e.Name.LocalName == "matrix").Value;
      // These are the first three rows of the instance matrix. Scale 2 with a clockwise quarter
      // turn maps x onto -y, and the last column holds the ModelOffset.Z of 1.
      Assert.Equal(new[] { 0, 2, 0, 0, -2, 0, 0, 0, 0, 0, 2, 1 }, matrix.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Take(12).Select(n => (int)Math.Round(double.Parse(n))));

      // The dem screenshot has the 60 x 40 size it was given, and its layer gets a flat 2 x 2
      // height map of its own.
      Assert.Equal(new Size(60, 40), new Bitmap(package.GetFile(layers[3].ImageFile)).Size);
      Assert.Equal(new double[,] { { 0, 0 }, { 0, 0 } }, HeightMap(package, layers[3].HeightMapFile));
      Assert.Equal(new Size(16, 8), new Bitmap(package.GetFile(layers[4].ImageFile)).Size);
      // The referenced layer keeps the bare file name, and the package does not hold that file.
      Assert.Equal("photo.png", layers[5].ImageFile);
      Assert.False(package.HasFile("photo.png"));
      Assert.Equal(new Size(40, 20), new Bitmap(package.GetFile(layers[6].ImageFile)).Size);
      package.Close();
    }

    [Fact]
    public void ScreenshotsShowTheLayersInTheirColoursAtTheirPlaces()
    {
      ExportLayer photo = Settings(Add(Photo()));
      photo.ImageType = ExportImageType.Screenshot;
      photo.ImageSize = new Size(80, 40); // not chosen: a raster takes its own size by default
      ExportLayer parcels = Settings(_parcels);
      parcels.ExportType = ExportType.Image;
      parcels.ImageType = ExportImageType.Screenshot;
      parcels.ImageSize = new Size(50, 20);

      Assert.Empty(Click(new ExportCommand()));

      SceneFile file;
      ScenePackage package = OpenPackage(out file);
      SceneFileLayer[] layers = file.Maps.Cast<SceneFileMap>().Single().Layers.Cast<SceneFileLayer>().ToArray();
      // Copying into a second Bitmap detaches the pixels from the package stream, which a
      // stream-based GDI+ bitmap needs to stay open; that is what allows the package to be closed
      // before the pixels are read.
      Bitmap parcelsImage = new Bitmap(new Bitmap(package.GetFile(layers.Single(l => l.Name == "parcels").ImageFile)));
      Bitmap photoImage = new Bitmap(new Bitmap(package.GetFile(layers.Single(l => l.Name == "photo").ImageFile)));
      package.Close();
      // The 80 x 40 set above is ignored, since UseRasterSize stays on.
      Assert.Equal(new Size(40, 20), photoImage.Size);
      Assert.Equal(Color.Red.ToArgb(), photoImage.GetPixel(10, 10).ToArgb());
      Assert.Equal(Color.Blue.ToArgb(), photoImage.GetPixel(30, 10).ToArgb());
      // 5 m a pixel: parcel alpha fills the west 100 m, beta the south half of the east 50 m.
      Assert.NotEqual(0, parcelsImage.GetPixel(10, 10).A);
      Assert.Equal(0, parcelsImage.GetPixel(30, 10).A);
      // Column 45 is 225 m east of the image's west edge; row 15 is 75 m down from its top, in the
      // southern half, while row 5 is in the northern half.
      Assert.NotEqual(0, parcelsImage.GetPixel(45, 15).A);
      Assert.Equal(0, parcelsImage.GetPixel(45, 5).A);
    }

    [Fact]
    public void TerrainHeightMapsFollowRasterTinContoursAndPoints()
    {
      _exportMap.TerrainLayer = _dem;
      Settings(_dem);
      Settings(_roads).Settings.Top.Height = 1;
      double[,] raster = TerrainAfterExport();
      // The grid spans the 300 x 200 m of dem.asc; its southern row of cells holds 4 5 6.
      int rows = raster.GetLength(0), columns = raster.GetLength(1);
      for (int row = 0; row < rows; row++)
        for (int col = 0; col < columns; col++)
          Assert.Equal((row * 200.0 / (rows - 1) < 100 ? 4 : 1) + Math.Min(2, (int)(col * 300.0 / (columns - 1) / 100)), raster[row, col]);
      // The road's conforming top runs 1 m above the cells 4, 5 and 6 it crosses.
      SceneFile file;
      ScenePackage package = OpenPackage(out file);
      double[] top = Positions(Xml(package, file.Maps[0].Layers[0].ModelFilePrefix + "_00000000.dae")).Select(p => p.Item3).ToArray();
      package.Close();
      // The road top follows the cells 4 to 6 plus its Top.Height of 1, so its heights run from 5
      // to 7 and pass through 6.
      Assert.Equal(5, top.Min(), 6);
      Assert.Equal(7, top.Max(), 6);
      Assert.Contains(top, z => Math.Abs(z - 6) < 1e-6);
      _scene.GetExportLayer(_dem, false).Export = false;
      _scene.GetExportLayer(_roads, false).Export = false;

      _exportMap.TerrainLayer = _app.Doc.AddData(_map, "tin:" + Path.Combine(_data, "spots.shp"));
      double[,] tin = TerrainAfterExport();
      // columns still holds the width from the raster round. On the plane z = 10 + x / 30 + y / 5,
      // node [0, 0] is 10, the last column (300 m east) is 10 + 300 / 30 = 20, and the middle
      // column (150 m) is 15. No node may be left without a height.
      Assert.Equal(10, tin[0, 0], 6);
      Assert.Equal(20, tin[0, columns - 1], 6);
      Assert.Equal(15, tin[0, (columns - 1) / 2], 6);
      Assert.DoesNotContain(tin.Cast<double>(), double.IsNaN);

      _exportMap.TerrainLayer = _roads;
      _exportMap.TerrainHeightField = "WIDTH";
      // With roads as the terrain and WIDTH as the height field, every node takes the road's 4.
      Assert.All(TerrainAfterExport().Cast<double>(), z => Assert.Equal(4, z));

      _exportMap.TerrainLayer = _spots;
      _exportMap.TerrainHeightField = "ELEV";
      double[,] points = TerrainAfterExport();
      // Each point fixes the grid node at or below and left of it; the rest is filled between.
      Assert.All(new[] { 10.0, 20, 25, 30, 40 }, z => Assert.Contains(z, points.Cast<double>()));
      // Filling between the points stays within their heights, 10 to 40, allowing for rounding.
      Assert.All(points.Cast<double>(), z => Assert.InRange(z, 10 - 1e-9, 40 + 1e-9));
    }

    [Fact]
    public void TerrainHeightsAtAndPastItsEdgesInAnotherMapProjection()
    {
      // The TIN of spots.shp is the plane z = 10 + x / 30 + y / 5 over its 300 x 100 m; in the
      // map's projection its eastings are 100 km less.
      Terrain terrain = new Terrain();
      terrain.MapProjection = (ESRI.ArcGIS.Geometry.IProjectedCoordinateSystem)ESRI.ArcGIS.Geometry.SpatialReferenceClass.FromWkt(TestData.Utm.Replace("500000.0", "400000.0"));
      // MapProjection is set before Build.
      terrain.Build(LayerFactory.OpenTin(Path.Combine(_data, "spots.shp")), null, null, false);
      // 400150 is 500150 in the TIN's own eastings, 150 m in, and 4000050 is 50 m north of its
      // south edge: 10 + 150 / 30 + 50 / 5 = 25.
      Assert.Equal(25, terrain.GetZ(400150, 4000050), 6);
      // Past the top, right and bottom edges the height is that of the nearest edge.
      Assert.Equal(35, terrain.GetZ(400150, 4000150), 6);
      Assert.Equal(30, terrain.GetZ(400450, 4000050), 6);
      Assert.Equal(15, terrain.GetZ(400150, 3999950), 6);
    }

    double[,] TerrainAfterExport()
    {
      // Runs Export Now, expecting no message box, and returns the first map's terrain grid.
      Assert.Empty(Click(new ExportCommand()));
      SceneFile file;
      ScenePackage package = OpenPackage(out file);
      double[,] z = HeightMap(package, file.Maps[0].Terrain.HeightMapFile);
      package.Close();
      return z;
    }

    [Fact]
    public void CopyDataAndResourcesBringAttributesTexturesModelsAndBackgroundIntoThePackage()
    {
      _scene.CopyData = true;
      _scene.CopyResources = true;
      ExportLayer parcels = Settings(_parcels);
      parcels.Settings.Sides.Export = true;
      parcels.Settings.Sides.Material.MaterialType = ExportMaterialType.Texture;
      parcels.Settings.Sides.Material.LibraryMaterial = new LibraryMaterial(InLibrary("Materials", "Brick.jpg"));
      parcels.Settings.Top.Material.MaterialType = ExportMaterialType.Texture;
      parcels.Settings.Top.Material.LibraryMaterial = new LibraryMaterial(InLibrary("Materials", "ScrollingBrick.template"));
      // A model outside the library whose texture sits in a subfolder.
      Directory.CreateDirectory(Path.Combine(_data, "tex"));
      File.Copy(Path.Combine(FixedSettings.LibraryRoot, "Models", "Wood.jpg"), Path.Combine(_data, "tex", "Bark.jpg"));
      // Post.dae is Tree.dae with its texture redirected to tex/Bark.jpg and the COLLADA namespace
      // added, so copying it must follow a path into a subfolder.
      File.WriteAllText(Path.Combine(_data, "Post.dae"), File.ReadAllText(Path.Combine(FixedSettings.LibraryRoot, "Models", "Tree.dae"))
        .Replace("<init_from>Wood.jpg</init_from>", "<init_from>tex/Bark.jpg</init_from>")
        .Replace("<COLLADA ", "<COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" "));
      Settings(_spots).Settings.ModelFile = Path.Combine(_data, "Post.dae");
      ILayer crates = Add("spots.shp");
      crates.Name = "crates";
      Settings(crates).Settings.ModelFile = InLibrary("Models", "Crate.3ds");

      List<string> messages = Click(new ExportCommand());

      // Copying data and resources produces exactly one message box, which mentions both.
      Assert.Contains("scene resources and data", messages.Single());
      SceneFile file;
      ScenePackage package = OpenPackage(out file);
      SceneFileLayer[] layers = file.Maps[0].Layers.Cast<SceneFileLayer>().ToArray();
      // parcels' attributes are packed as quoted CSV with a header row, one line per feature, in
      // FID order.
      Assert.Equal("\"FID\",\"NAME\",\"HEIGHT\",\"CODE\"\r\n\"0\",\"alpha\",\"12.5\",\"3\"\r\n\"1\",\"beta\",\"7\",\"4\"",
        Text(package, layers[0].SourcePath).Replace(Environment.NewLine, "\r\n"));
      // layers[2] is crates, the second layer made from spots.shp; roads and dem are not exported
      // in this test.
      Assert.Equal("crates2.csv", layers[2].SourcePath);
      foreach (string name in new[] { "Mountains.xml", "Mountains_up.jpg", "Brick.jpg", "Bark.jpg", "Crate.3ds", "Wood.jpg" })
        Assert.True(package.HasFile(name), name);
      Assert.Contains("texture Brick.jpg", Text(package, "Layers_parcels_0_Top.material"));
      // The packed Post.dae now points at Bark.jpg at the package root instead of tex/Bark.jpg.
      Assert.Equal("Bark.jpg", Xml(package, "Post.dae").Descendants().First(e => e.Name.LocalName == "init_from").Value);
      Assert.Contains("<init_from>Post.dae</init_from>", Text(package, layers[1].ModelFilePrefix + "_00000000.dae"));
      Assert.Contains("Brick.jpg</init_from>", Text(package, layers[0].ModelFilePrefix + "_00000000.dae"));
      MemoryStream crate = new MemoryStream();
      package.GetFile("Crate.3ds").CopyTo(crate);
      // The 3ds model is copied byte for byte.
      Assert.Equal(File.ReadAllBytes(Path.Combine(FixedSettings.LibraryRoot, "Models", "Crate.3ds")), crate.ToArray());
      package.Close();
    }

    [Fact]
    public void ModelWithAChunkSmallerThanItsHeaderFailsToLoad()
    {
      // The top chunk of Broken.3ds declares a size of 0.
      string model = Path.Combine(_data, "Broken.3ds");
      File.WriteAllBytes(model, new byte[] { 0x4D, 0x4D, 0, 0, 0, 0 });
      // Loading runs on a task with a 10 s limit, so a load that never gets past the zero-sized
      // chunk fails the test instead of hanging it.
      System.Threading.Tasks.Task<Exception> load = System.Threading.Tasks.Task.Run(() => Record.Exception(() => new ThreeDSFile().Load(model)));
      Assert.True(load.Wait(10000));
      Assert.IsType<InvalidDataException>(load.Result);
    }

    [Fact]
    public void ExportSelectedExportsWholeSceneFirstThenReplacesOnlyTheSelectedFeatures()
    {
      ExportLayer parcels = Settings(_parcels);
      parcels.Settings.Top.Height = 10;
      Settings(_roads);
      Settings(_spots).Settings.ModelFile = InLibrary("Models", "Tree.dae");
      List<string> listed = new List<string>();
      // With no folder for the package the export fails, and the dialog says so.
      Assert.Contains("DirectoryNotFoundException", ExportSelected(listed).Single());
      listed.Clear();
      Directory.CreateDirectory(Path.GetDirectoryName(_scene.ExportFileName));
      Assert.Empty(ExportSelected(listed));
      // With nothing selected, each layer shows a count of 0 and none is checked. The driver then
      // checks parcels, and the whole scene is exported first.
      Assert.Equal(new[] { "parcels 0 False", "roads 0 False", "spots 0 False" }, listed);
      Assert.True(File.Exists(_scene.ExportFileName));

      ((IFeatureSelection)_parcels).SelectionSet.Add(1);
      // A clip box counts only the selected features inside it: beta lies east of this one.
      Assert.Equal(0, ArcUtil.CountSelectedFeatures((IFeatureLayer)_parcels, new BoundingBox(500000, 4000000, 0, 500150, 4000150, 0)));
      Assert.Equal(1, ArcUtil.CountSelectedFeatures((IFeatureLayer)_parcels));
      // The height is changed after the first export, so the rewritten model of beta (20) can be
      // told apart from alpha's untouched one (10).
      parcels.Settings.Top.Height = 20;
      // A second messenger stands in for a running viewer. It connects to the extension's server
      // pipe, retrying through WaitFor, and keeps the ReloadFeatures it receives.
      ZalroFenMessenger viewer = new ZalroFenMessenger(MessengerTests.FreePort());
      ReloadFeaturesEventArgs reload = null;
      viewer.ReloadFeatures += (s, e) => reload = e;
      try
      {
        MessengerTests.WaitFor(() => viewer.Connect(ZalroFenExtension.GetInstance(_app).Messenger.ServerPipeName));
        listed.Clear();
        Assert.Empty(ExportSelected(listed));
        // Waits for the reload notice to arrive before the viewer is closed.
        MessengerTests.WaitFor(() => reload != null);
      }
      finally
      {
        viewer.Close();
      }

      Assert.Equal(new[] { "parcels 1 True", "roads 0 False", "spots 0 False" }, listed);
      Assert.Equal(parcels.ID, reload.LayerID);
      Assert.Equal(new uint[] { 1 }, reload.OIDs);
      SceneFile file;
      ScenePackage package = OpenPackage(out file);
      // Replacing the selected features moves parcels to the end of the layer list, after the
      // untouched roads and spots.
      Assert.Equal(new[] { "roads", "spots", "parcels" }, file.Maps[0].Layers.Cast<SceneFileLayer>().Select(l => l.Name));
      string prefix = file.Maps[0].Layers.GetByID(parcels.ID).ModelFilePrefix;
      Assert.Equal(10, Positions(Xml(package, prefix + "_00000000.dae")).Select(p => p.Item3).Distinct().Single());
      Assert.Equal(20, Positions(Xml(package, prefix + "_00000001.dae")).Select(p => p.Item3).Distinct().Single());
      // Layers that were not checked keep their models, such as the tree at OID 4.
      Assert.True(package.HasFile(file.Maps[0].Layers.GetByID(_scene.GetExportLayer(_spots, false).ID).ModelFilePrefix + "_00000004.dae"));
      package.Close();
      // No .temp file is left next to the package.
      Assert.False(File.Exists(_scene.ExportFileName + ".temp"));
    }

    // Runs Export Selected and presses Export on its dialog, noting each listed layer, its
    // selection count and whether it came checked; gives the messages shown.
    List<string> ExportSelected(List<string> listed)
    {
      return Click(new ExportSelectedCommand(), (form, text) =>
      {
        // A form with text is a message box and gets OK. Otherwise it is the Export Selected
        // dialog, whose list is read before Export is pressed.
        if (text != null)
          return "OK";
        ListView list = (ListView)form.Controls["lstLayers"];
        listed.AddRange(list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.Checked));
        // When no layer comes checked, the first one is checked so that Export has something to
        // export.
        if (list.CheckedItems.Count == 0)
          list.Items[0].Checked = true;
        return "Export";
      });
    }

    [Fact]
    public void CancelWhileTheLargeExtentWarningIsUpLeavesNoPackage()
    {
      // One column and two rows of 600 km cells make an extent of 600 by 1200 km, which triggers
      // the large-extent warning.
      File.WriteAllText(Path.Combine(_data, "big.asc"), "ncols 1\nnrows 2\nxllcorner 500000\nyllcorner 0\ncellsize 600000\n1\n2\n");
      File.WriteAllText(Path.Combine(_data, "big.prj"), TestData.Utm);
      Settings(Add("big.asc"));

      List<string> messages = Click(new ExportCommand(), (form, text) =>
      {
        // The answer runs on the form's thread through BeginInvoke, so Cancel is set on the
        // progress window from there while the warning is still up; the warning then gets its
        // usual answer.
        if (text != null && text.Contains("very large extent"))
          ((ExportProgressWindow)Application.OpenForms.Cast<Form>().First(f => f is ExportProgressWindow)).Cancel = true;
        return text == null ? null : text.Contains("Do you want") ? "Yes" : "OK";
      });

      // Only the warning and the cancellation notice appear, and no package is written.
      Assert.Equal(2, messages.Count);
      Assert.Contains("The layer 'big' has a very large extent", messages[0]);
      Assert.Equal("The scene export was cancelled.", messages[1]);
      Assert.False(File.Exists(_scene.ExportFileName));
    }

    /// <summary>
    /// Answers the add-in's dialogs from a background thread while a command runs: notes each
    /// message box's text and presses the button that answer names (by default Yes or OK); other
    /// forms get answer with a null text and the named button of theirs is pressed.
    /// </summary>
    class DialogDriver : IDisposable
    {
      public readonly List<string> Messages = new List<string>();
      readonly Func<Form, string, string> _answer;
      readonly Thread _thread;
      /// <summary>
      /// volatile makes the polling loop see the stop flag written by Dispose on another thread.
      /// </summary>
      volatile bool _stop;

      public DialogDriver(Func<Form, string, string> answer)
      {
        _answer = answer ?? ((form, text) => text == null ? null : text.Contains("Do you want") ? "Yes" : "OK");
        // As a background thread, a driver that is never disposed does not keep the test process
        // alive.
        _thread = new Thread(Run) { IsBackground = true };
        _thread.Start();
      }

      void Run()
      {
        // Each form is handled once; HashSet.Add returns false for forms already seen.
        HashSet<Form> seen = new HashSet<Form>();
        while (!_stop)
        {
          Form[] forms;
          try
          {
            // Reading OpenForms from this thread can fail while forms open or close. The round is
            // then retried at once, without the pause.
            forms = Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated && f.Visible).ToArray();
          }
          catch (InvalidOperationException)
          {
            continue;
          }
          // The progress window is left alone and stays up while the export runs.
          foreach (Form form in forms.Where(f => !(f is ExportProgressWindow) && seen.Add(f)))
          {
            // A form with a private msgbox_text field is treated as a message box, and its text is
            // read from that field.
            System.Reflection.FieldInfo field = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            string text = field == null ? null : (string)field.GetValue(form);
            if (text != null)
              lock (Messages) Messages.Add(text);
            try
            {
              // The click must run on the form's own thread. BeginInvoke queues it there without
              // blocking the driver, and throws if the form's handle is already gone.
              form.BeginInvoke((MethodInvoker)(() =>
              {
                string name = _answer(form, text);
                // & is removed so that mnemonic captions such as &Yes match. If no button has the
                // answered name, nothing is pressed.
                Control button = form.Controls.Cast<Control>().FirstOrDefault(c => c is Button && c.Text.Replace("&", "") == name);
                ((Button)button)?.PerformClick();
              }));
            }
            catch (InvalidOperationException)
            {
              // closed meanwhile
            }
          }
          // Polls for new forms every 20 ms.
          Thread.Sleep(20);
        }
      }

      public void Dispose()
      {
        _stop = true;
        // Join waits for the loop to finish its current round, so no message is added after the
        // caller has the list.
        _thread.Join();
      }
    }
  }
}
