/*
 * Static helpers for an ArcMap extension built on ArcObjects. They make colours and UIDs, look up
 * fields, count and list selected features through cursors, and enumerate maps and layers,
 * including matching layers by name across maps. Spatial filters made from a BoundingBox restrict
 * those searches. FieldInfo pairs a field with its layer-level info for binding. FreeImage wraps
 * one native FreeImage.dll image handle that is loaded, rescaled and saved, and freed in Close or
 * the finalizer.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Imaging;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// ArcUtil keeps no state of its own; each method works only on the arguments it receives, so
    /// the helpers can be called in any order.
    /// </summary>
    public static class ArcUtil
    {
        /// <summary>
        /// Releases a host object that is a COM object; a managed one needs no release.
        /// </summary>
        public static void ReleaseComObject(object o)
        {
            if (System.Runtime.InteropServices.Marshal.IsComObject(o))
                System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
        }

        public static IColor MakeColor(int r, int g, int b)
        {
            // The three-component overload forwards a fixed 255, so every colour made through it
            // gets the same Transparency.
            return MakeColor(r, g, b, 255);
        }
        public static IColor MakeColor(int r, int g, int b, int a)
        {
            IRgbColor col = new RgbColorClass();
            col.Red = r;
            col.Green = g;
            col.Blue = b;
            // The fourth argument is narrowed to a byte, so callers should keep it within 0 to
            // 255; an unchecked cast of 300 would store 44.
            col.Transparency = (byte)a;
            return col;
        }
        public static UID MakeUID(string clsid)
        {
            UIDClass uid = new UIDClass();
            // The string becomes the UID value unchanged; no format check happens here.
            uid.Value = clsid;
            return uid;
        }

        public static void SetDocumentDirty(IDocument document)
        {
            // Documents that do not implement IDocumentDirty are left untouched and raise no
            // error.
            if (document is IDocumentDirty)
            {
                ((IDocumentDirty)document).SetDirty();
            }
        }
        public static IField GetField(ILayer layer, string fieldName)
        {
            IField field = null;
            // The layer itself is cast to ITable; for a layer that is not also a table, or a name
            // FindField cannot locate, the result is null.
            ITable tbl = layer as ITable;
            if (tbl != null)
            {
                int index = tbl.FindField(fieldName);
                if (index >= 0)
                {
                    field = tbl.Fields.get_Field(index);
                }
            }
            return field;
        }
        public static int GetOIDField(ITable table)
        {
            IField field;
            IFields fields = table.Fields;
            // The result is the index of the first OID-type field in field order, or -1 when the
            // table has none; it is a field index, not an object ID.
            for (int i = 0; i < fields.FieldCount; i++)
            {
                field = fields.get_Field(i);
                if (field.Type == esriFieldType.esriFieldTypeOID)
                {
                    return i;
                }
            }
            return -1;
        }

        public static int CountRecords(ICursor cursor)
        {
            int n = 0;
            // Counting advances the cursor to its end, so the same cursor cannot be read again
            // afterwards; a cursor with no rows gives 0.
            while (cursor.NextRow() != null)
            {
                n++;
            }
            return n;
        }
        public static int CountSelectedFeatures(IFeatureLayer layer)
        {
            // A newly constructed BoundingBox is forwarded, so that box's Empty flag decides
            // between a whole-selection count and a filtered one.
            return CountSelectedFeatures(layer, new BoundingBox());
        }
        /// <summary>
        /// A spatial filter is built only when bounds is not Empty; otherwise filter stays null and
        /// the search runs over the whole selection.
        /// </summary>
        public static int CountSelectedFeatures(IFeatureLayer layer, BoundingBox bounds)
        {
            ICursor cursor;
            IQueryFilter filter = null;
            IFeatureSelection selection = (IFeatureSelection)layer;
            if (!bounds.Empty)
            {
                // CreateSpatialQuery uses a contains relation, so when bounds are set only
                // features lying inside the box are counted.
                filter = CreateSpatialQuery(bounds);
            }
            // The features the search finds are counted, so a filter restricts the result.
            selection.SelectionSet.Search(filter, true, out cursor);
            return CountRecords(cursor);
        }
        public static List<uint> GetSelectedFeatureIDs(IFeatureSelection selection)
        {
            IEnumIDs ids;
            List<uint> list = new List<uint>();
            // The ID enumerator is read until it yields a negative value; each ID is then cast to
            // uint, which expects IDs to be non-negative.
            ids = selection.SelectionSet.IDs;
            int id = ids.Next();
            while (id >= 0)
            {
                list.Add((uint)id);
                id = ids.Next();
            }
            return list;
        }
        public static List<Vector3> GetPoints(IPointCollection points)
        {
            IPoint pt;
            List<Vector3> vertices = new List<Vector3>();
            for (int i = 0; i < points.PointCount; i++)
            {
                pt = points.get_Point(i);
                // Only X and Y are kept; Z is set to 0 for every vertex.
                vertices.Add(new Vector3(pt.X, pt.Y, 0));
            }

            // The point collection must hold at least one point, since both the first and last
            // entries are read. A closed ring repeats its first point at the end, and that
            // duplicate is dropped, so 5 points with equal ends yield 4 vertices.
            if (vertices[vertices.Count - 1].Equals(vertices[0]))
            {
                vertices.RemoveAt(vertices.Count - 1);
            }
            return vertices;
        }

        /// <summary>
        /// Get a list of all fields on the layer
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        public static List<FieldInfo> GetFields(ILayer layer)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            if (layer is IFeatureLayer)
            {
                // Field and field info are read at the same index from ITableFields, so each
                // FieldInfo pairs a field with its own info; layers that are not feature layers
                // give an empty list.
                ITableFields tblFields = (ITableFields)layer;
                for (int i = 0; i < tblFields.FieldCount; i++)
                {
                    fields.Add(new FieldInfo(tblFields.get_Field(i), tblFields.get_FieldInfo(i)));
                }
            }
            return fields;
        }

        /// <summary>
        /// Gets a list of all maps in the given document
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static List<IMap> GetMaps(IMxDocument document)
        {
            List<IMap> maps = new List<IMap>();
            for (int i = 0; i < document.Maps.Count; i++)
            {
                // The maps are gathered into a new list, so adding to or removing from it does not
                // change the document's map collection.
                maps.Add(document.Maps[i]);
            }
            return maps;
        }
        public static object GetDefaultValue(esriFieldType type)
        {
            // The result is a zero typed to match the field: a SmallInteger field gets a short 0
            // and a String field an empty string. Any type not listed, such as Date, falls through
            // to a boxed int 0.
            switch (type)
            {
                case esriFieldType.esriFieldTypeDouble:
                    return 0.0;
                case esriFieldType.esriFieldTypeInteger:
                case esriFieldType.esriFieldTypeOID:
                    return 0;
                case esriFieldType.esriFieldTypeSingle:
                    return 0.0f;
                case esriFieldType.esriFieldTypeSmallInteger:
                    return (short)0;
                case esriFieldType.esriFieldTypeString:
                    return "";
            }
            return 0;
        }
        public static ICursor Search(ITable table, string where)
        {
            IQueryFilter filter = new QueryFilterClass();
            filter.WhereClause = where;
            // The second argument asks for a recycling cursor, so a returned row may be reused by
            // the next NextRow call and should be read before advancing.
            return table.Search(filter, true);
        }
        public static ILine CreateSegment(IPoint from, IPoint to)
        {
            ILine line = new LineClass();
            line.PutCoords(from, to);
            return line;
        }
        public static double GetDistance(IPoint a, IPoint b)
        {
            double diffx = a.X - b.X;
            double diffy = a.Y - b.Y;
            // This is a plain 2D Euclidean distance that ignores Z; for example, (0,0) and (3,4)
            // are 5 apart.
            return Math.Sqrt((diffx * diffx) + (diffy * diffy));
        }
        public static List<object> GetUniqueValues(ILayer layer, string field, int maxValueCount)
        {
            List<object> list = new List<object>();
            if (layer is IFeatureLayer) // only get this for layers that have data. Not optimal probably...
            {

                ITable table = (ITable)layer;
                // A null filter reads every row of the layer's table, so the cost grows with the
                // table size, not with maxValueCount.
                ICursor cursor = table.Search(null, true);
                System.Data.DataTable dt = new System.Data.DataTable();
                // Every value is copied into a one-column DataTable so that ToTable with distinct
                // set to true can drop the duplicates.
                dt.Columns.Add(field);
                int index = table.Fields.FindField(field);
                int cnt = 0;
                IRow row = cursor.NextRow();

                while (row != null)
                {
                    dt.Rows.Add(row.get_Value(index));
                    row = cursor.NextRow();
                }
                System.Data.DataTable dtUnique = dt.DefaultView.ToTable(true, field);
                for (int i = 0; i < dtUnique.Rows.Count; i++)
                {
                    object obj = dtUnique.Rows[i][field];
                    list.Add(obj);
                    cnt++;
                    // A maxValueCount of zero or less means no limit; with a limit of 3 and 5
                    // distinct values, the first 3 in the distinct table's order are returned.
                    if (cnt >= maxValueCount && maxValueCount > 0)
                    {
                        break;
                    }
                }
                ArcUtil.ReleaseComObject(cursor);
            }
            return list;
        }

        /// <summary>
        /// Get all layers in the map that can be exported by this export utility.
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public static List<ILayer> GetExportableLayers(IMap map)
        {
            IEnumLayer layers;
            ILayer layer;
            List<ILayer> result = new List<ILayer>();

            UID layerID = new UIDClass();
            // Any exception during enumeration is swallowed, and the layers collected before it
            // are returned; a map with no layers gives an empty list.
            try
            {
                if (map.LayerCount > 0)
                {
                    // GetDataLayers uses this same UID string; both pass it as the layer-type
                    // filter to get_Layers with the recursive flag set.
                    layerID.Value = "{6CA416B1-E160-11D2-9F4E-00C04F6BC78E}";
                    layers = map.get_Layers(layerID, true);
                    layers.Reset();
                    layer = layers.Next();
                    while (layer != null)
                    {
                        // From the filtered layers, only feature and raster layers are kept.
                        if (layer is IFeatureLayer || layer is IRasterLayer)
                        {
                            result.Add(layer);
                        }
                        layer = layers.Next();
                    }
                }
            }
            catch { }
            return result;
        }

        public static List<ILayer> GetDataLayers(IMap map)
        {
            IEnumLayer layers;
            ILayer layer;
            List<ILayer> result = new List<ILayer>();

            UID layerID = new UIDClass();
            try
            {
                if (map.LayerCount > 0)
                {
                    layerID.Value = "{6CA416B1-E160-11D2-9F4E-00C04F6BC78E}";
                    layers = map.get_Layers(layerID, true);
                    layers.Reset();
                    layer = layers.Next();
                    while (layer != null)
                    {
                        // Unlike GetExportableLayers, every layer the filtered enumerator yields
                        // is kept.
                        result.Add(layer);
                        layer = layers.Next();
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Gets all layers in the given map
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public static List<ILayer> GetLayers(IMap map)
        {
            IEnumLayer layers;
            ILayer layer;
            List<ILayer> result = new List<ILayer>();

            try
            {
                if (map.LayerCount > 0)
                {
                    // A null UID applies no type filter, so every layer is listed.
                    layers = map.get_Layers(null, true);
                    layers.Reset();
                    layer = layers.Next();
                    while (layer != null)
                    {
                        result.Add(layer);
                        layer = layers.Next();
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Gets the list of layers in other scenarios in the given document that match the given layer by name.
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<ILayer> GetOtherScenarioLayers(ILayer layer, IMxDocument doc)
        {
            List<ILayer> others = new List<ILayer>();
            foreach (IMap map in GetMaps(doc))
            {
                foreach (ILayer l in GetLayers(map))
                {
                    // Names are matched across every map, including the layer's own. Only the
                    // exact instance passed in is skipped, by reference comparison, so a
                    // same-named layer in the same map is also returned.
                    if (l.Name == layer.Name && l != layer)
                    {
                        others.Add(l);
                    }
                }
            }
            return others;
        }

        /// <summary>
        /// Gets the layer in scenario 'map' that has the same name as the 'layer' param... 
        /// this function should only be called with layer from db scenario and map from 3d scenario,
        /// or vice versa since layer instances probaby won't be that same even if they represent the same layer on disk.
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static ILayer GetLayerInScenario(ILayer layer, IMap map)
        {
            foreach (ILayer l in GetLayers(map))
            {
                // The first layer in GetLayers order whose name equals the given layer's is
                // returned, or null if none matches.
                if (l.Name == layer.Name)
                {
                    return l;
                }
            }
            return null;
        }

        public static IQueryFilter CreateSpatialQuery(BoundingBox bounds)
        {
            ISpatialFilter query = new SpatialFilterClass();
            query.Geometry = bounds.GetEnvelope();
            // The envelope is the query geometry, so the contains relation selects the features
            // that lie inside the box.
            query.SpatialRel = esriSpatialRelEnum.esriSpatialRelContains;
            return query;
        }
    }
    // A generic class used in the bindings.. a combo box is simply bound to a list of this type.
    public class FieldInfo
    {
        /// <summary>
        /// These hold the field and its matching field info, as paired by index in GetFields.
        /// </summary>
        public IField Field;
        public IFieldInfo Info;
        public FieldInfo(IField field, IFieldInfo info)
        {
            Field = field;
            Info = info;
        }
    }

    /// <summary>
    /// Each instance owns at most one native image handle in _image; Close and the finalizer
    /// release it, and Load releases any previous handle first.
    /// </summary>
    public class FreeImage
    {
        // use FreeImage.dll to load tga files
        [System.Runtime.InteropServices.DllImport("FreeImage.dll")]
        private static extern IntPtr FreeImage_Load(FreeImage_Format format, string filename, int flags);
        [System.Runtime.InteropServices.DllImport("FreeImage.dll")]
        private static extern FreeImage_Format FreeImage_GetFileType(string filename, int size);
        [System.Runtime.InteropServices.DllImport("FreeImage.dll")]
        private static extern IntPtr FreeImage_Rescale(IntPtr image, int width, int height, FreeImage_Filter filter);
        [System.Runtime.InteropServices.DllImport("FreeImage.dll")]
        private static extern int FreeImage_Save(FreeImage_Format format, IntPtr image, string filename, int flags);
        [System.Runtime.InteropServices.DllImport("FreeImage.dll")]
        private static extern void FreeImage_Unload(IntPtr image);

        private IntPtr _image;
        /// <summary>
        /// The format found at load time is reused by Rescale and by the one-argument Save.
        /// </summary>
        private FreeImage_Format _format;

        public FreeImage(string filename)
        {
            _image = IntPtr.Zero;
            // Load's result is not returned from the constructor; check Loaded afterwards to see
            // whether the file opened.
            Load(filename);
        }
        /// <summary>
        /// Rescale uses this constructor to wrap a handle returned by the native library; the new
        /// instance owns that handle and frees it on Close or finalization.
        /// </summary>
        private FreeImage(IntPtr image, FreeImage_Format format)
        {
            _image = image;
            _format = format;
        }
        ~FreeImage()
        {
            Close();
        }

        public FreeImage_Format Format
        {
            get { return _format; }
        }
        public bool Loaded
        {
            // The handle is compared with IntPtr.Zero, which holds for pointers of any width.
            get { return _image != IntPtr.Zero; }
        }

        public bool Load(string filename)
        {
            Close();
            // FreeImage_GetFileType detects the format from the file, and the same format is
            // passed to the loader.
            _format = FreeImage_GetFileType(filename, 0);
            _image = FreeImage_Load(_format, filename, 0);
            return _image != IntPtr.Zero;
        }
        public void Close()
        {
            if (_image != IntPtr.Zero)
            {
                FreeImage_Unload(_image);
                // Zeroing the handle makes repeated Close calls, and the finalizer after an
                // explicit Close, do nothing.
                _image = IntPtr.Zero;
            }
        }
        public FreeImage Rescale(int width, int height, FreeImage_Filter filter)
        {
            // The source image stays loaded; the rescaled copy is a separate instance with its own
            // handle and the same format.
            return new FreeImage(FreeImage_Rescale(_image, width, height, filter), _format);
        }
        public bool Save(string filename)
        {
            return Save(filename, _format);
        }
        public bool Save(string filename, FreeImage_Format format)
        {
            // A nonzero native result is reported as success.
            return FreeImage_Save(format, _image, filename, 0) != 0;
        }
    }
}
