using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ZalroFen.MxExtension
{
  public partial class SceneExporter
  {
    /// <summary>
    /// Draws the layer for bounds (map projection) into an image of imageSize through the host's
    /// display and adds it to the package as a PNG file named fileName.
    /// </summary>
    private void SaveLayerImage(ILayer layer, string fileName, Size imageSize, BoundingBox bounds)
    {
      Projection proj = new Projection(((IGeoDataset)layer).SpatialReference as IProjectedCoordinateSystem, this._mapProj);
      Bitmap image = new Bitmap(imageSize.Width, imageSize.Height);
      Graphics g = Graphics.FromImage(image);
      LayerRenderer.Draw(g, layer, proj.Inverse(bounds).GetEnvelope(), imageSize);
      g.Dispose();

      // The PNG goes through memory because the package's zip stream cannot seek.
      MemoryStream png = new MemoryStream();
      image.Save(png, ImageFormat.Png);
      image.Dispose();
      png.WriteTo(_package.AddNewFile(fileName));
    }
  }
}
