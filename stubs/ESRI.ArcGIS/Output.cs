// Stand-in for the GIS host's API (Output), written from the add-in's callers.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Output
{
  public interface IExport
  {
    string ExportFileName { get; set; }
    double Resolution { get; set; }
    IEnvelope PixelBounds { get; set; }
    int StartExporting();
    void FinishExporting();
    void Cleanup();
  }

  // Exports into a PNG file: StartExporting hands out a device context on a clear image of the
  // pixel bounds' size, FinishExporting writes the image to the file, Cleanup lets it go.
  public class ExportPNGClass : IExport
  {
    private Bitmap _image;
    private Graphics _graphics;
    private int _hDC;

    public ExportPNGClass()
    {
      ExportFileName = "";
      Resolution = 96;
    }

    public string ExportFileName { get; set; }
    public double Resolution { get; set; }
    public IEnvelope PixelBounds { get; set; }

    public int StartExporting()
    {
      Cleanup();
      _image = new Bitmap((int)Math.Round(PixelBounds.Width), (int)Math.Round(PixelBounds.Height), PixelFormat.Format32bppArgb);
      _image.SetResolution((float)Resolution, (float)Resolution);
      _graphics = Graphics.FromImage(_image);
      _hDC = DeviceContexts.Open(_graphics);
      return _hDC;
    }

    public void FinishExporting()
    {
      _graphics.Flush();
      _image.Save(ExportFileName, ImageFormat.Png);
    }

    public void Cleanup()
    {
      if (_image != null)
      {
        DeviceContexts.Close(_hDC);
        _graphics.Dispose();
        _image.Dispose();
        _image = null;
      }
    }
  }
}
