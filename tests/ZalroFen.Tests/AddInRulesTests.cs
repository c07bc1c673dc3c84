/*
 * Tests add-in rules that need no running host: how feature fields replace fixed heights, scales
 * and offsets, how layer settings survive a round trip through a property-set stream, XML
 * serialization, cloning, reflective access to members and events, and triangulation of a concave
 * polygon. Features come from the shapefiles that TestData.Create writes, opened through
 * LayerFactory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ZalroFen.MxExtension;
using Xunit;

namespace ZalroFen.Tests
{
  public class AddInRulesTests
  {
    /// <summary>
    /// Opens the shapefile as a feature layer and returns the first feature of a search with no
    /// filter, which for parcels.shp is the first parcel.
    /// </summary>
    static IFeature FirstFeature(string shapefile)
    {
      return ((IFeatureLayer)LayerFactory.Open(shapefile)).Search(null, false).NextFeature();
    }

    [Fact]
    public void HeightsScalesAndOffsetsComeFromFieldsOnlyWhenAsked()
    {
      IFeature parcel = FirstFeature(Path.Combine(TestData.Create(), "parcels.shp"));
      ExportSettings settings = new ExportSettings();
      settings.Top.Height = 3;
      settings.ModelScale = 2;
      settings.ModelOffset.Z = 1;
      // While no Use...Field flag is set, the fixed values apply: a top height of 3 and a model
      // scale of 2.
      Assert.Equal(3, settings.Top.GetHeight(parcel));
      Assert.Equal(2, settings.GetModelScale(parcel));

      settings.Top.UseHeightField = true;
      settings.Top.HeightField = "HEIGHT";
      settings.UseModelScaleField = true;
      settings.ModelScaleField = "CODE";
      settings.ModelOffset.UseZField = true;
      settings.ModelOffset.ZField = "HEIGHT";
      // With the flags set, the first parcel's HEIGHT of 12.5 and CODE of 3 are used. The Z offset
      // becomes 12.5, not 12.5 plus the fixed 1, so a field replaces the fixed value rather than
      // adding to it.
      Assert.Equal(12.5, settings.Top.GetHeight(parcel));
      Assert.Equal(3, settings.GetModelScale(parcel));
      Assert.Equal(12.5, settings.ModelOffset.GetOffset(parcel).z);
    }

    [Fact]
    public void LayerSettingsWithMapAndRandomChoicesSurvivePropertySetStreams()
    {
      // This is a field-mapped layer keyed on CODE. The entry for 3.0 gives a 30 m top and
      // AllOtherValues gives a 5 m top, so after the round trip the first parcel (CODE 3) gets 30
      // and the second, whose CODE has no entry, falls back to 5.
      ExportLayer layer = new ExportLayer();
      layer.ExportType = ExportType.FieldMap;
      layer.SettingsMapField = "CODE";
      ExportSettings three = new ExportSettings();
      three.Top.Height = 30;
      three.FieldValue = 3.0;
      layer.SettingsMap[3.0] = three;
      ExportSettings others = new ExportSettings();
      others.Top.Height = 5;
      layer.SettingsMap[ExportLayer.AllOtherValues] = others;
      ExportSettings random = new ExportSettings();
      random.ModelFile = "Tree.dae";
      layer.RandomChoices.Add(random);
      PropertySet props = new PropertySet();
      props["ExportSettings"] = layer;
      // A Size is neither a primitive nor a settings object. It is stored next to the layer so the
      // test also checks that such a value comes back equal.
      props["Frame"] = new System.Drawing.Size(640, 480);

      MemoryStream stream = new MemoryStream();
      ((IPersistStream)props).Save(new StreamAdapter(stream), 1);
      // Rewinds the stream so that Load reads the block Save just wrote from its start.
      stream.Position = 0;
      PropertySet read = new PropertySet();
      ((IPersistStream)read).Load(new StreamAdapter(stream));
      ExportLayer copy = (ExportLayer)read["ExportSettings"];

      Assert.Equal(30, copy.SettingsMap[3.0].Top.Height);
      Assert.Equal(5, copy.SettingsMap[ExportLayer.AllOtherValues].Top.Height);
      Assert.Equal("Tree.dae", copy.RandomChoices[0].ModelFile);
      Assert.Equal(new System.Drawing.Size(640, 480), read["Frame"]);
      string dir = TestData.Create();
      IFeatureCursor cursor = ((IFeatureLayer)LayerFactory.Open(Path.Combine(dir, "parcels.shp"))).Search(null, false);
      Assert.Equal(30, copy.GetSettings(cursor.NextFeature()).Top.Height);
      Assert.Equal(5, copy.GetSettings(cursor.NextFeature()).Top.Height);
    }

    /// <summary>
    /// Test type for the serializer: an enum from the add-in's assembly, a date, a list of strings,
    /// and a list of nested notes that may contain null.
    /// </summary>
    public class Note
    {
      public ExportType Kind { get; set; }
      public DateTime When { get; set; }
      public List<string> Names { get; set; } = new List<string>();
      public List<Note> Notes { get; set; } = new List<Note>();
    }

    [Fact]
    public void SerializerReadsBackEnumsDatesStringsAndItemsOfOtherAssemblies()
    {
      // The date includes 10 ms, so a round trip that drops milliseconds fails the equality check.
      Note note = new Note { Kind = ExportType.Image, When = new DateTime(2020, 5, 6, 7, 8, 9, 10) };
      note.Names.Add("a");
      note.Notes.Add(null);
      note.Notes.Add(new Note { Kind = ExportType.FieldMap });
      Note copy = new Note();
      XmlSerialize.LoadFromXml(copy, XmlSerialize.SaveToXml(note));
      Assert.Equal(ExportType.Image, copy.Kind);
      Assert.Equal(note.When, copy.When);
      Assert.Equal(new[] { "a" }, copy.Names);
      // Reads the last nested note by counting from the end, so the check holds whether or not the
      // null entry is kept.
      Assert.Equal(ExportType.FieldMap, copy.Notes[copy.Notes.Count - 1].Kind);
    }

    [Fact]
    public void ClonedSettingsAreIndependent()
    {
      ExportLayer layer = new ExportLayer();
      layer.Settings.Top.Height = 4;
      ExportLayer copy = layer.Clone();
      // The original must keep its 4, so Clone must not share the Settings or Top objects between
      // the copies.
      copy.Settings.Top.Height = 9;
      Assert.Equal(4, layer.Settings.Top.Height);
    }

    /// <summary>
    /// Nothing here implements IDisposable, which the HasInterface assertion relies on.
    /// </summary>
    public class Source
    {
      public event EventHandler Fired;
      public int Count { get { return 7; } }
      public string Join(string a, string b) { return a + b; }
      public void Fire() { if (Fired != null) Fired(this, EventArgs.Empty); }
    }

    /// <summary>
    /// Counts calls to Heard, the handler hooked up by name to Source.Fired.
    /// </summary>
    int _heard;
    void Heard(object sender, EventArgs e) { _heard++; }

    [Fact]
    public void ObjectWrapperReadsCallsAndHooksByName()
    {
      Source source = new Source();
      ObjectWrapper wrapper = new ObjectWrapper(source);
      Assert.Equal(7, wrapper.GetProperty("Count"));
      Assert.Equal("ab", wrapper.ExecuteMethod("Join", "a", "b"));
      Assert.False(wrapper.HasInterface("System.IDisposable"));

      // AddEventHandler returns the handler object that RemoveEventHandler needs. Of the two Fire
      // calls only the first reaches Heard, so the count ends at 1.
      object handler = wrapper.AddEventHandler("Fired", this, "Heard");
      source.Fire();
      wrapper.RemoveEventHandler("Fired", handler);
      source.Fire();
      Assert.Equal(1, _heard);
    }

    [Fact]
    public void ConcavePolygonTriangulatesIntoItsArea()
    {
      Shape shape = new Shape();
      // An L-shape: the 2 x 2 square from (0,0) to (2,2) minus its corner square from (1,1) to
      // (2,2), giving an area of 4 - 1 = 3. Six vertices yield 6 - 2 = 4 triangles when no points
      // are added.
      foreach (double[] p in new[] { new[] { 0.0, 0 }, new[] { 2.0, 0 }, new[] { 2.0, 1 }, new[] { 1.0, 1 }, new[] { 1.0, 2 }, new[] { 0.0, 2 } })
        shape.AddOuterVertex(p[0], p[1]);
      shape.CloseOuterLoop();

      List<ModelFace> faces;
      new PolygonTriangleGenerator().Triangulate(shape, false, out faces);

      double area = 0;
      foreach (ModelFace face in faces)
      {
        Vector3 a = shape.Vertices[face.A].pt;
        // Each triangle's area is half the absolute z of the cross product of its two edges from
        // A, so the sum is independent of winding; 6 is the decimal precision of the comparison.
        area += Math.Abs(shape.Vertices[face.B].pt.Subtract(a).CrossProductZ(shape.Vertices[face.C].pt.Subtract(a))) / 2;
      }
      Assert.Equal(4, faces.Count);
      Assert.Equal(3, area, 6);
    }
  }
}
