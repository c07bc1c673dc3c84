/*
 * General helpers used by the exporter: one-byte-per-character null-terminated string I/O, unique
 * file and name generation, where-clause building, raster extent and output image size, field
 * value parsing, index lists, and cloning of vertex and edge lists. ImageUtil adds two
 * System.Drawing helpers that each return a new image for the caller to dispose. Neither class
 * keeps state, so methods can be called in any order. ReadString and WriteString share one byte
 * format, so text written by one reads back through the other.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Imaging;

using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using RasterDataset = ESRI.ArcGIS.DataSourcesRaster.RasterDataset;

namespace ZalroFen.MxExtension
{
    public static class Util
    {
        /// <summary>
        /// Reads a string from a binary stream, strings are assumed to be null-terminated.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static string ReadString(BinaryReader reader)
        {
            StringBuilder sb = new StringBuilder();
            // Each byte becomes one char directly, with no encoding, and the zero terminator is
            // consumed but not kept. A stream that ends before a zero byte makes ReadByte throw
            // EndOfStreamException.
            for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            {
                sb.Append((char)b);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Writes a null-terminated string to the specified binary stream
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        public static void WriteString(BinaryWriter writer, string value)
        {
            int i;
            byte[] chars = new byte[value.Length + 1];
            char[] valueChars = value.ToCharArray();
            for (i = 0; i < valueChars.Length; i++)
            {
                // Each char is cast to a byte, so only its low 8 bits survive; "ab" is written as
                // three bytes: 'a', 'b' and 0.
                chars[i] = (byte)valueChars[i];
            }
            chars[value.Length] = 0; // null terminator
            writer.Write(chars);
        }

        /// <summary>
        /// Creates a string which indicates a valid full path to a file in the given folder that has the given name and extension.
        /// The path returned will point to a file which does not exist yet.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="name"></param>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static string GetFileName(string folder, string name, string ext)
        {
            int seq = 0;
            // find a file name that doesn't exist yet in the folder
            string filename = Path.Combine(folder, name + seq + ext);
            while (File.Exists(filename))
            {
                seq++;
                filename = Path.Combine(folder, name + seq + ext);
            }
            return filename;
        }

        /// <summary>
        /// Creates a 'where' clause for the query filter, fieldName is the field to use in the where clause,
        /// op is the comparison operator, and value is the value to compare the field against.
        /// If the field name has a space in it, the field name gets wrapped in brackets.
        /// If values are strings, then the value will be wrapped in quotes.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="op"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string CreateWhereClause(string fieldName, string op, object value)
        {
            StringBuilder sb = new StringBuilder();
            // A field name containing a space is bracketed, e.g. "Land Use" becomes [Land Use];
            // other names are written bare.
            if (fieldName.Contains(" "))
            {
                sb.Append("[").Append(fieldName).Append("]");
            }
            else
            {
                sb.Append(fieldName);
            }
            // The operator is inserted verbatim with no spacing added, so it must be a complete
            // comparison such as "=" or " LIKE ".
            sb.Append(op);
            if (value is string)
            {
                sb.Append("\"");
            }
            // Double quotes inside a string value are doubled, so O"k with "=" on field Name gives
            // Name="O""k"; non-string values are appended through StringBuilder's object overload.
            sb.Append(value is string ? ((string)value).Replace("\"", "\"\"") : value);
            if (value is string)
            {
                sb.Append("\"");
            }
            return sb.ToString();
        }

        public static IEnvelope GetImageExtent(IRasterLayer layer, IProjectedCoordinateSystem coords)
        {
            IRasterProps props = (IRasterProps)layer.Raster;
            props.MeanCellSize();

            IEnvelope extent;
            IEnvelope layerExtent = props.Extent;
            // Without a target projection the layer's own extent is returned as is.
            if (coords == null)
            {
                extent = layerExtent;
            }
            else
            {
                extent = new EnvelopeClass();
                IProjectedCoordinateSystem layerCoords = (((IGeoDataset)layer).SpatialReference as IProjectedCoordinateSystem);
                WKSPoint pt;
                pt.X = layerExtent.XMin;
                pt.Y = layerExtent.YMin;
                // Corners are converted to geographic coordinates only when the layer is
                // projected; otherwise they are passed to Forward unchanged.
                if (layerCoords != null)
                {
                    layerCoords.Inverse(1, ref pt); // convert the projected minx, miny to latLong
                }
                coords.Forward(1, ref pt); // put that lat long into the new surface coords                
                extent.XMin = pt.X;
                extent.YMin = pt.Y;

                // Only the min and max corners are transformed, so the result is the box spanned
                // by those two projected points.
                pt.X = layerExtent.XMax;
                pt.Y = layerExtent.YMax;
                if (layerCoords != null)
                {
                    layerCoords.Inverse(1, ref pt);
                }
                coords.Forward(1, ref pt);
                extent.XMax = pt.X;
                extent.YMax = pt.Y;
            }
            return extent;
        }

        public static List<Vector3> GetCoords(List<Vertex> vertices)
        {
            List<Vector3> pts = new List<Vector3>();
            foreach (Vertex vertex in vertices)
            {
                pts.Add(vertex.pt);
            }
            return pts;
        }
        public static List<Vector2> GetTexCoords(List<Vertex> vertices)
        {
            List<Vector2> txs = new List<Vector2>();
            foreach (Vertex vertex in vertices)
            {
                txs.Add(vertex.tx);
            }
            return txs;
        }
        public static List<ushort> CreateUShortIndexList(ushort start, ushort length)
        {
            // The stop value is computed as a ushort, so start + length above 65535 wraps around:
            // start 65530 with length 10 gives stop 4 and an empty list.
            ushort stop = (ushort)(start + length);
            List<ushort> list = new List<ushort>();
            for (ushort i = start; i < stop; i++)
            {
                list.Add(i);
            }
            return list;
        }
        public static List<int> CreateIndexList(int start, int length)
        {
            // Start 3 with length 4 yields 3, 4, 5, 6; a length of zero or less yields an empty
            // list.
            int stop = start + length;
            List<int> list = new List<int>();
            for (int i = start; i < stop; i++)
            {
                list.Add(i);
            }
            return list;
        }
        public static string GetUniqueName(string name, List<string> existingNames)
        {
            if (existingNames.Contains(name))
            {
                // Suffixes start at 1 and climb to the first unused one: "Layer" with existing
                // "Layer" and "Layer1" gives "Layer2".
                int n = 1;
                while (existingNames.Contains(name + n))
                {
                    n++;
                }
                return name + n;
            }
            return name;
        }
        public static bool IsKnownImageExt(string ext)
        {
            // The match is case-sensitive and expects the leading dot, so ".TIF" or "tif" returns
            // false.
            switch (ext)
            {
                case ".tif":
                case ".jpg":
                case ".png":
                case ".gif":
                case ".bmp":
                case ".tiff":
                case ".tga":
                    return true;
            }
            return false;
        }

        public static Size GetLayerImageSize(ExportLayer info, IEnvelope clipRegion)
        {
            Size size;
            // The raster's own pixel size is used only when UseRasterSize is set and the layer is
            // a raster layer; otherwise the configured ImageSize applies.
            if (info.UseRasterSize && info.Layer is IRasterLayer)
            {
                IRasterLayer raster = (IRasterLayer)info.Layer;
                IRasterProps props = (IRasterProps)raster.Raster;
                size = new Size(props.Width, props.Height);
            }
            else
            {
                size = info.ImageSize;
            }
            if (clipRegion != null)
            {
                IGeoDataset layerBounds = (IGeoDataset)info.Layer;
                // The size is scaled by the clip-to-layer extent ratio and rounded up: 1000x500
                // with a clip half as wide and a quarter as tall as the layer gives 500x125.
                size = new Size((int)Math.Ceiling(size.Width * (clipRegion.Width / layerBounds.Extent.Width)),
                                (int)Math.Ceiling(size.Height * (clipRegion.Height / layerBounds.Extent.Height)));
            }
            return size;
        }

        public static object Parse(string value, esriFieldType type)
        {
            object result = null;
            try
            {
                // Parsing follows the current culture. Text that fails to parse, and any type not
                // listed, such as Blob, gives null rather than an exception.
                switch (type)
                {
                    case esriFieldType.esriFieldTypeDate:
                        result = DateTime.Parse(value);
                        break;
                    case esriFieldType.esriFieldTypeDouble:
                        result = Double.Parse(value);
                        break;
                    case esriFieldType.esriFieldTypeGUID:
                        result = new Guid(value);
                        break;
                    case esriFieldType.esriFieldTypeInteger:
                    case esriFieldType.esriFieldTypeOID:
                        result = Int32.Parse(value);
                        break;
                    case esriFieldType.esriFieldTypeSingle:
                        result = Single.Parse(value);
                        break;
                    case esriFieldType.esriFieldTypeSmallInteger:
                        result = Int16.Parse(value);
                        break;
                    case esriFieldType.esriFieldTypeString:
                        result = value;
                        break;
                }
            }
            catch { }
            return result;
        }

        public static List<Vertex> Clone(List<Vertex> list)
        {
            List<Vertex> clone = new List<Vertex>();
            foreach (Vertex v in list)
            {
                // Each vertex is copied through Vertex.Clone, so the new list does not share
                // entries with the source.
                clone.Add(v.Clone());
            }
            return clone;
        }
        public static EdgeList Clone(EdgeList edges, Shape newParent)
        {
            EdgeList clone = new EdgeList();
            foreach (Edge e in edges)
            {
                // The edges are rebuilt with the same endpoint indices but attached to newParent,
                // so the indices must stay valid in that shape's vertex list.
                clone.Add(new Edge(e.AIndex, e.BIndex, newParent));
            }
            return clone;
        }
        public static List<Edge> Clone(List<Edge> edges, Shape newParent)
        {
            List<Edge> clone = new List<Edge>();
            foreach (Edge e in edges)
            {
                clone.Add(new Edge(e.AIndex, e.BIndex, newParent));
            }
            return clone;
        }

        public static void ShowError(IWin32Window owner, Exception ex)
        {
            if (owner == null)
            {
                // The full exception text, including its stack trace, is shown, and the dialog is
                // owned by the given window when there is one.
                MessageBox.Show(ex.ToString(), "Scenario 3D", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(owner, ex.ToString(), "Scenario 3D", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        public static string GetValidMaterialName(string name)
        {
            // Only spaces are replaced with underscores; other characters pass through unchanged.
            name = name.Replace(' ', '_');
            return name;
        }
        public static string RemoveTrailingSlash(string path)
        {
            // Only one trailing backslash is removed; a trailing forward slash is left as is.
            if (path.EndsWith("\\"))
            {
                return path.Substring(0, path.Length - 1);
            }
            return path;
        }
    }

    public static class ImageUtil
    {
        /// <summary>
        /// Creates a copy of the source image resized to the given dimensions.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Image ResizeImage(Image source, int width, int height)
        {
            // The Bitmap constructor already scales the source, and drawing it again over the same
            // area gives the result at the given size; the caller owns the returned image.
            Bitmap img = new Bitmap(source, width, height);
            Graphics gr = Graphics.FromImage(img);
            gr.DrawImage(source, 0, 0, width, height);
            gr.Dispose();
            return img;
        }

        /// <summary>
        /// Creates an image of a single color with the given width and height.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public static Image CreateSolidImage(int width, int height, Color color)
        {
            // The bitmap is 24-bit RGB with no alpha channel, and the whole area is filled with
            // the given colour.
            Bitmap img = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Graphics gr = Graphics.FromImage(img);
            using (SolidBrush brush = new SolidBrush(color))
                gr.FillRectangle(brush, new Rectangle(0, 0, width, height));
            gr.Dispose();
            return img;
        }
    }
}
