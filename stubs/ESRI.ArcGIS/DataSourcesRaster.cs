// Stand-in for the GIS host's API (DataSourcesRaster), written from the add-in's callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.DataSourcesRaster
{
  public interface IRaster
  {
  }

  public interface IRaster2 : IRaster
  {
    int ToPixelColumn(double X);
    int ToPixelRow(double Y);
  }

  public interface IRasterBand
  {
  }

  public interface IRasterBandCollection
  {
    IRasterBand Item(int Index);
  }

  public interface IRawPixels
  {
    IPixelBlock CreatePixelBlock(IPnt Size);
    void Read(IPnt tlc, IPixelBlock block);
  }

  public interface IPixelBlock
  {
    object GetVal(int plane, int X, int Y);
  }

  public interface IRasterProps
  {
    IEnvelope Extent { get; }
    int Width { get; }
    int Height { get; }
    object NoDataValue { get; }
    IPnt MeanCellSize();
  }

  public interface RasterDataset : IGeoDataset
  {
  }

  public class PixelBlockClass : IPixelBlock
  {
    internal readonly float[,] Values;

    internal PixelBlockClass(int width, int height)
    {
      Values = new float[width, height];
    }

    /// <summary>
    /// Only plane 0 exists and values come back as boxed float even for image bands, whereas the
    /// library gives one plane per band and values of the raster's own pixel type.
    /// </summary>
    public object GetVal(int plane, int X, int Y)
    {
      if (plane != 0)
      {
        throw new ArgumentOutOfRangeException("plane");
      }
      return Values[X, Y];
    }
  }

  public class RasterBandClass : IRasterBand, IRawPixels
  {
    private readonly RasterClass _raster;

    internal RasterBandClass(RasterClass raster)
    {
      _raster = raster;
    }

    public IPixelBlock CreatePixelBlock(IPnt Size)
    {
      return new PixelBlockClass((int)Size.X, (int)Size.Y);
    }

    public void Read(IPnt tlc, IPixelBlock block)
    {
      float[,] values = ((PixelBlockClass)block).Values;
      for (int x = 0; x < values.GetLength(0); x++)
      {
        for (int y = 0; y < values.GetLength(1); y++)
        {
          values[x, y] = _raster.GetValue((int)tlc.X + x, (int)tlc.Y + y);
        }
      }
    }
  }

  // One band of values over a north-up extent: an ESRI ASCII grid (heights), or band 0 (red) of
  // an image placed by its world file, which keeps its picture for drawing. Cells outside the
  // raster or holding NoData read as NaN.
  public class RasterClass : IRaster2, IRasterProps, IRasterBandCollection, RasterDataset
  {
    private readonly float[] _values;
    private Bitmap _grey;
    private Bitmap _picture;

    private RasterClass(float[] values, int width, int height, IEnvelope extent, object noData, ISpatialReference sr)
    {
      _values = values;
      Width = width;
      Height = height;
      Extent = extent;
      NoDataValue = noData;
      SpatialReference = sr;
      extent.SpatialReference = sr;
    }

    public int Width { get; private set; }
    public int Height { get; private set; }
    public IEnvelope Extent { get; private set; }
    public object NoDataValue { get; private set; }
    public ISpatialReference SpatialReference { get; private set; }

    public IPnt MeanCellSize()
    {
      PntClass size = new PntClass();
      size.SetCoords(Extent.Width / Width, Extent.Height / Height);
      return size;
    }

    // A point on the right or bottom edge belongs to the last column or row; one a millionth of a
    // cell outside an edge (rounding from projecting there and back) to the cell at that edge.
    public int ToPixelColumn(double X)
    {
      return ToPixel((X - Extent.XMin) / Extent.Width * Width, Width);
    }

    public int ToPixelRow(double Y)
    {
      return ToPixel((Extent.YMax - Y) / Extent.Height * Height, Height);
    }

    private static int ToPixel(double position, int count)
    {
      int pixel = (int)Math.Floor(position);
      return position > -1e-6 && position < count + 1e-6 ? Math.Max(0, Math.Min(count - 1, pixel)) : pixel;
    }

    public IRasterBand Item(int Index)
    {
      // Only band 0 is offered, so an image's green and blue cannot be read, unlike the library,
      // which gives every band of the dataset.
      if (Index != 0)
      {
        throw new ArgumentOutOfRangeException("Index");
      }
      return new RasterBandClass(this);
    }

    internal float GetValue(int col, int row)
    {
      return col < 0 || row < 0 || col >= Width || row >= Height ? float.NaN : _values[row * Width + col];
    }

    public static RasterClass Open(string path)
    {
      return string.Equals(System.IO.Path.GetExtension(path), ".asc", StringComparison.OrdinalIgnoreCase) ? FromAsciiGrid(path) : FromImage(path);
    }

    public static bool CanOpen(string path)
    {
      return string.Equals(System.IO.Path.GetExtension(path), ".asc", StringComparison.OrdinalIgnoreCase) || WorldFile(path) != null;
    }

    private static ISpatialReference ReadPrj(string path)
    {
      foreach (string prj in new[] { System.IO.Path.ChangeExtension(path, ".prj"), path + ".prj" })
      {
        if (File.Exists(prj))
        {
          return SpatialReferenceClass.FromWkt(File.ReadAllText(prj));
        }
      }
      return null;
    }

    public static RasterClass FromAsciiGrid(string path)
    {
      string[] words = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      Dictionary<string, double> header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
      int pos = 0;
      while (pos + 1 < words.Length && char.IsLetter(words[pos][0]))
      {
        header[words[pos]] = double.Parse(words[pos + 1], CultureInfo.InvariantCulture);
        pos += 2;
      }
      int width = (int)header["ncols"], height = (int)header["nrows"];
      double dx = header.ContainsKey("cellsize") ? header["cellsize"] : header["dx"];
      double dy = header.ContainsKey("cellsize") ? header["cellsize"] : header["dy"];
      double x = header.ContainsKey("xllcorner") ? header["xllcorner"] : header["xllcenter"] - dx / 2;
      double y = header.ContainsKey("yllcorner") ? header["yllcorner"] : header["yllcenter"] - dy / 2;
      double noData;
      bool hasNoData = header.TryGetValue("nodata_value", out noData);
      if (words.Length - pos < width * height)
      {
        throw new InvalidDataException("The grid holds fewer than ncols x nrows values: " + path);
      }
      float[] values = new float[width * height];
      for (int i = 0; i < values.Length; i++)
      {
        double v = double.Parse(words[pos + i], CultureInfo.InvariantCulture);
        values[i] = hasNoData && v == noData ? float.NaN : (float)v;
      }
      EnvelopeClass extent = new EnvelopeClass();
      extent.PutCoords(x, y, x + dx * width, y + dy * height);
      return new RasterClass(values, width, height, extent, hasNoData ? (object)noData : null, ReadPrj(path));
    }

    // The world file of a.jpg is a.jgw, a.jpgw or a.wld.
    private static string WorldFile(string path)
    {
      string ext = System.IO.Path.GetExtension(path);
      if (ext.Length < 3)
      {
        return null;
      }
      return new[] { ext.Substring(0, 2) + ext.Substring(ext.Length - 1) + "w", ext + "w", ".wld" }
        .Select(e => System.IO.Path.ChangeExtension(path, e)).FirstOrDefault(File.Exists);
    }

    public static RasterClass FromImage(string path)
    {
      string worldFile = WorldFile(path);
      if (worldFile == null)
      {
        throw new FileNotFoundException("The image has no world file: " + path);
      }
      double[] w = File.ReadAllLines(worldFile).Where(l => l.Trim().Length > 0).Take(6)
        .Select(l => double.Parse(l.Trim(), CultureInfo.InvariantCulture)).ToArray();
      using (Bitmap image = new Bitmap(path))
      {
        int width = image.Width, height = image.Height;
        float[] values = new float[width * height];
        BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        byte[] bytes = new byte[data.Stride * height];
        Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
        image.UnlockBits(data);
        for (int row = 0; row < height; row++)
        {
          for (int col = 0; col < width; col++)
          {
            values[row * width + col] = bytes[row * data.Stride + col * 4 + 2];
          }
        }
        // Of the six world-file values only the x cell size w[0], the y cell size w[3] (negative
        // for north-up) and the upper-left cell centre w[4], w[5] are used; the rotation terms
        // w[1] and w[2] are ignored, so a rotated image is placed north-up here, unlike the
        // library. Example: w[0]=2, w[3]=-2, w[4]=101, w[5]=499 gives xmin 100 and ymax 500.
        double xmin = w[4] - w[0] / 2, ymax = w[5] - w[3] / 2;
        EnvelopeClass extent = new EnvelopeClass();
        extent.PutCoords(xmin, ymax + w[3] * height, xmin + w[0] * width, ymax);
        return new RasterClass(values, width, height, extent, null, ReadPrj(path)) { _picture = new Bitmap(image) };
      }
    }

    // An image in its own colours; a grid in grey levels.
    internal Bitmap Picture()
    {
      return _picture ?? GreyImage();
    }

    // The values as grey levels from the lowest (black) to the highest (white); NaN is clear.
    internal Bitmap GreyImage()
    {
      if (_grey != null)
      {
        return _grey;
      }
      float[] valid = _values.Where(v => !float.IsNaN(v)).ToArray();
      float min = valid.Length > 0 ? valid.Min() : 0, max = valid.Length > 0 ? valid.Max() : 0;
      int[] argb = new int[_values.Length];
      for (int i = 0; i < argb.Length; i++)
      {
        int g = max > min ? (int)((_values[i] - min) / (max - min) * 255) : 128;
        argb[i] = float.IsNaN(_values[i]) ? 0 : Color.FromArgb(255, g, g, g).ToArgb();
      }
      _grey = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
      BitmapData data = _grey.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
      for (int row = 0; row < Height; row++)
      {
        Marshal.Copy(argb, row * Width, data.Scan0 + row * data.Stride, Width);
      }
      _grey.UnlockBits(data);
      return _grey;
    }
  }
}
