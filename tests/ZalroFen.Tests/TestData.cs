/*
 * Writes the data sets with the Esri shapefile writer of NetTopologySuite and as plain text, each
 * with the Utm projection. Create returns the folder for callers to open the files from. The
 * coordinates sit near easting 500000, the false easting of the zone, which lies on its central
 * meridian.
 */
using System.IO;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;

namespace ZalroFen.Tests
{
  /// <summary>
  /// Small GIS data made for the tests in a fresh folder: parcels.shp (two polygons with NAME,
  /// HEIGHT and CODE), roads.shp (a line), spots.shp (points with Z) and dem.asc (a 3 x 2 grid),
  /// all in UTM zone 13N.
  /// </summary>
  static class TestData
  {
    /// <summary>
    /// WKT of WGS 84 UTM zone 13N, passed as the projection of every shapefile and written as the
    /// grid's .prj.
    /// </summary>
    public const string Utm = "PROJCS[\"WGS_1984_UTM_Zone_13N\",GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"False_Easting\",500000.0],PARAMETER[\"False_Northing\",0.0],PARAMETER[\"Central_Meridian\",-105.0],PARAMETER[\"Scale_Factor\",0.9996],PARAMETER[\"Latitude_Of_Origin\",0.0],UNIT[\"Meter\",1.0]]";

    public static string Create()
    {
      string dir = TestFolder.Create();
      GeometryFactory f = new GeometryFactory();
      // Box sizes 100 and 50 give parcel alpha x 500000..500100 and beta x 500200..500250, both
      // from y 4000000. HEIGHT is stored as a double and CODE as an integer.
      Feature[] parcels = {
        new Feature(Box(f, 500000, 4000000, 100), new AttributesTable { { "NAME", "alpha" }, { "HEIGHT", 12.5 }, { "CODE", 3 } }),
        new Feature(Box(f, 500200, 4000000, 50), new AttributesTable { { "NAME", "beta" }, { "HEIGHT", 7.0 }, { "CODE", 4 } }),
      };
      Shapefile.WriteAllFeatures(parcels, Path.Combine(dir, "parcels.shp"), Utm);
      Feature[] roads = {
        new Feature(f.CreateLineString(new[] { new Coordinate(500000, 4000020), new Coordinate(500250, 4000020) }), new AttributesTable { { "WIDTH", 4.0 } }),
      };
      Shapefile.WriteAllFeatures(roads, Path.Combine(dir, "roads.shp"), Utm);
      // The offsets are the four corners of a 300 x 100 rectangle plus its centre (150, 50). Each
      // point's Z and its ELEV attribute are the third value: 10, 20, 30, 40 and 25 at the centre.
      Feature[] spots = new[] { (0.0, 0.0, 10.0), (300, 0, 20), (0, 100, 30), (300, 100, 40), (150, 50, 25) }
        .Select((p, i) => new Feature(f.CreatePoint(new CoordinateZ(500000 + p.Item1, 4000000 + p.Item2, p.Item3)), new AttributesTable { { "ELEV", p.Item3 } }))
        .ToArray();
      Shapefile.WriteAllFeatures(spots, Path.Combine(dir, "spots.shp"), Utm);
      // ESRI ASCII grid: 3 columns and 2 rows of 100 m cells from the lower-left corner (500000,
      // 4000000), so it covers 300 x 200 m. Rows are listed from the top, so 1 2 3 is the northern
      // row.
      File.WriteAllText(Path.Combine(dir, "dem.asc"), "ncols 3\nnrows 2\nxllcorner 500000\nyllcorner 4000000\ncellsize 100\nNODATA_value -9999\n1 2 3\n4 5 6\n");
      // The .prj beside dem.asc gives the grid the same projection as the shapefiles.
      File.WriteAllText(Path.Combine(dir, "dem.prj"), Utm);
      return dir;
    }

    static Polygon Box(GeometryFactory f, double x, double y, double size)
    {
      // The ring goes up, right and down, which is clockwise, the outer-ring order of shapefiles.
      // It repeats the first coordinate so that it is closed.
      return f.CreatePolygon(new[] { new Coordinate(x, y), new Coordinate(x, y + size), new Coordinate(x + size, y + size), new Coordinate(x + size, y), new Coordinate(x, y) });
    }
  }
}
