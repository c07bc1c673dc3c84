/*
 * Tests for the shared scene model. A scene built in memory is saved and read back. Numbers are
 * parsed under a culture that uses a decimal comma. A tour is asked for a camera between two
 * bookmarks. A scene package adds, names, reopens and copies files. The zip helper round-trips a
 * folder and reports a missing archive. The only shared helper is TestFolder, which gives each
 * caller its own new directory under the temp path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using ZalroFen.Shared;
using Xunit;

namespace ZalroFen.Tests
{
  public class SharedSceneTests
  {
    [Fact]
    public void SceneFileRoundTripKeepsMapsLayersMaterialsBookmarksToursAndSettings()
    {
      // The scene has one map with one layer and one material, one bookmark, and one tour that
      // reuses that same bookmark, so every part the round trip checks is present once.
      SceneFile scene = new SceneFile();
      scene.Author = "me";
      scene.Background = "Mountains";
      SceneFileMap map = new SceneFileMap();
      map.Name = "Map";
      map.ID = 7;
      map.Terrain.HeightMapFile = "terrain.hmf";
      // The assertion on YMax below reads back the fourth argument, 20.
      map.Terrain.Extent = new SceneFileExtent(0, 10, 0, 20, 1, 2);
      SceneFileLayer layer = new SceneFileLayer();
      layer.Name = "Roads";
      layer.ID = 3;
      layer.LayerType = SceneFileLayerType.Extruded;
      SceneFileMaterial material = new SceneFileMaterial();
      material.Name = "Brick";
      material.ScriptFile = "Brick.material";
      layer.Materials.Add(material);
      map.Layers.Add(layer);
      scene.Maps.Add(map);
      SceneFileBookmark mark = new SceneFileBookmark();
      mark.Name = "View";
      mark.Time = 2;
      mark.CameraPosition = new SceneFileVector(1, 2, 3);
      SceneFileTour tour = new SceneFileTour();
      tour.Name = "Tour";
      tour.Bookmarks.Add(mark);
      // The same bookmark object goes into both the scene and the tour, so the file must carry it
      // in both places.
      scene.Bookmarks.Add(mark);
      scene.Tours.Add(tour);
      scene.Settings.SetSetting("Viewer", "Speed", 5);

      MemoryStream stream = new MemoryStream();
      scene.Save(stream);
      // Reading goes through a new MemoryStream over the saved bytes, so the reader starts at
      // position 0 whatever position Save left the first stream at.
      SceneFile read = new SceneFile(new MemoryStream(stream.ToArray()));

      Assert.Equal("me", read.Author);
      SceneFileMap readMap = read.Maps[0];
      Assert.Equal((uint)7, readMap.ID);
      Assert.Equal("terrain.hmf", readMap.Terrain.HeightMapFile);
      Assert.Equal(20, readMap.Terrain.Extent.YMax);
      // The layer is looked up by its ID, 3, rather than by index, so the ID itself must survive
      // the round trip.
      SceneFileLayer readLayer = readMap.Layers.GetByID(3);
      Assert.Equal(SceneFileLayerType.Extruded, readLayer.LayerType);
      Assert.Equal("Brick.material", readLayer.Materials[0].ScriptFile);
      Assert.Equal(3, read.Bookmarks[0].CameraPosition.Z);
      Assert.Equal("View", read.Tours.GetByName("Tour").Bookmarks[0].Name);
      // A missing setting would return the default 0, so reading 5 shows the setting was written
      // and parsed.
      Assert.Equal(5, read.Settings.GetIntegerSetting("Viewer", "Speed", 0));
    }

    [Fact]
    public void SceneFileNumbersReadTheSameUnderAnyCulture()
    {
      // The thread's culture is kept here and restored in finally, so later tests on this thread
      // keep their own culture.
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      // de-DE uses a comma as the decimal separator, so "2.5" and "0.5" parse to the expected
      // values only if the reader parses invariantly.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        string xml = "<Scene><ZScale>2.5</ZScale><Extent xmin=\"0.5\" xmax=\"1\" ymin=\"0\" ymax=\"1\" zmin=\"0\" zmax=\"1\"/></Scene>";
        SceneFile scene = new SceneFile(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        Assert.Equal(2.5f, scene.ZScale);
        Assert.Equal(0.5f, scene.BackgroundOffset);
        Assert.Equal(0.5, scene.Extent.XMin);
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    [Fact]
    public void TourInterpolatesCameraBetweenBookmarks()
    {
      SceneFileTour tour = new SceneFileTour();
      SceneFileBookmark first = new SceneFileBookmark();
      first.Time = 1;
      first.CameraPosition = new SceneFileVector(0, 0, 0);
      SceneFileBookmark second = new SceneFileBookmark();
      second.Time = 2;
      second.CameraPosition = new SceneFileVector(10, 20, 40);
      tour.Bookmarks.Add(first);
      tour.Bookmarks.Add(second);

      // With bookmarks at times 1 and 2, the test expects GetValueAt(2) to give the midpoint of
      // the two positions: X 5 of 0..10 and Z 20 of 0..40, to six decimal places.
      SceneFileVector position = tour.GetValueAt(2).CameraPosition;

      Assert.Equal(5, position.X, 6);
      Assert.Equal(20, position.Z, 6);
    }

    [Fact]
    public void ScenePackageAddsReadsNamesUniquelyAndCopies()
    {
      // Each test gets its own folder, so the packages a.scene and b.scene never meet files from
      // another run.
      string folder = TestFolder.Create();
      ScenePackage package = new ScenePackage(Path.Combine(folder, "a.scene"));
      package.Create();
      SceneFile scene = new SceneFile();
      scene.Author = "packed";
      scene.Save(package.AddNewFile("scene.xml"));
      package.AddNewFile("shot0.png");
      // shot0.png is already in the package, so the next free name with that prefix and extension
      // is expected to be shot1.png.
      string unique = package.GetUniqueName("shot", ".png");
      package.Close();

      Assert.Equal("shot1.png", unique);
      package.Open();
      // The package is reopened after Close, so HasFile sees what was written to disk.
      Assert.True(package.HasFile("scene.xml"));
      ScenePackage copy = new ScenePackage(Path.Combine(folder, "b.scene"));
      // The target package is created, and so open, before CopyAllFiles writes into it. The source
      // was reopened just above.
      copy.Create();
      package.CopyAllFiles(copy);
      copy.Close();
      package.Close();

      copy.Open();
      // The copied scene.xml is read back as a scene, proving the contents were copied and not
      // only the name.
      Assert.Equal("packed", new SceneFile(copy.GetFile("scene.xml")).Author);
      copy.Close();
    }

    [Fact]
    public void ZipHelperZipsUnzipsAndReportsFailure()
    {
      string folder = TestFolder.Create();
      string source = Directory.CreateDirectory(Path.Combine(folder, "src")).FullName;
      File.WriteAllText(Path.Combine(source, "a.txt"), "hello");
      string zip = Path.Combine(folder, "a.zip");
      ZipHelper helper = new ZipHelper();

      // Zip returns true on success.
      Assert.True(helper.Zip(zip, source, true, ""));
      string target = helper.UnzipToTempFolder(zip);
      Assert.Equal("hello", File.ReadAllText(Path.Combine(target, "a.txt")));
      // After a successful unzip, GetLastError is the empty string.
      Assert.Equal("", helper.GetLastError());

      // A missing archive gives null rather than an exception, and the error text is then set.
      Assert.Null(helper.UnzipToTempFolder(Path.Combine(folder, "missing.zip")));
      Assert.NotEqual("", helper.GetLastError());
    }
  }

  static class TestFolder
  {
    public static string Create()
    {
      // The "N" format writes the Guid as 32 hex digits without hyphens, so each call gets a fresh
      // folder name.
      string folder = Path.Combine(Path.GetTempPath(), "zftest-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }
  }
}
