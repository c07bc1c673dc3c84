using System;
using System.Drawing;
using System.IO;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Output;

namespace ZalroFen.MxExtension
{
  public partial class SceneExporter
  {
    /// <summary>
    /// Draws the layer for bounds (map projection) into an image of imageSize through the host's
    /// display and PNG export, and adds it to the package as a PNG file named fileName.
    /// </summary>
    private void SaveLayerImage(ILayer layer, string fileName, Size imageSize, BoundingBox bounds)
    {
      Projection proj = new Projection(((IGeoDataset)layer).SpatialReference as IProjectedCoordinateSystem, this._mapProj);

      // The export writes to disk, so the image goes through a temp file. That file is deleted
      // afterwards, whether the export worked or not.
      string tempFile = System.IO.Path.GetTempFileName();
      IExport export = new ExportPNGClass();
      try
      {
        export.ExportFileName = tempFile;
        export.Resolution = 96;
        IEnvelope pixelBounds = new EnvelopeClass();
        pixelBounds.PutCoords(0, 0, imageSize.Width, imageSize.Height);
        export.PixelBounds = pixelBounds;

        tagRECT frame = new tagRECT();
        frame.right = imageSize.Width;
        frame.bottom = imageSize.Height;
        IDisplay display = new SimpleDisplayClass();
        display.DisplayTransformation.DeviceFrame = frame;
        display.DisplayTransformation.VisibleBounds = proj.Inverse(bounds).GetEnvelope();
        display.DisplayTransformation.Resolution = export.Resolution;

        int hDC = export.StartExporting();
        display.StartDrawing(hDC, (short)esriScreenCache.esriNoScreenCache);
        layer.Draw(esriDrawPhase.esriDPGeography, display, null);
        display.FinishDrawing();
        export.FinishExporting();
        export.Cleanup();

        _package.CopyIntoPackage(tempFile, fileName);
      }
      finally
      {
        try
        {
          File.Delete(tempFile);
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
