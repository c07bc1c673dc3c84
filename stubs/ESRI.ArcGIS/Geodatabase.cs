// Stand-in for the GIS host's API (Geodatabase), written from the add-in's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NG = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geodatabase
{
  public enum esriFieldType
  {
    esriFieldTypeSmallInteger = 0,
    esriFieldTypeInteger = 1,
    esriFieldTypeSingle = 2,
    esriFieldTypeDouble = 3,
    esriFieldTypeString = 4,
    esriFieldTypeDate = 5,
    esriFieldTypeOID = 6,
    esriFieldTypeGeometry = 7,
    esriFieldTypeGUID = 10,
    esriFieldTypeGlobalID = 11
  }

  public enum esriSpatialRelEnum
  {
    esriSpatialRelUndefined = 0,
    esriSpatialRelIntersects = 1,
    esriSpatialRelContains = 8
  }

  public enum esriWorkspaceType
  {
    esriFileSystemWorkspace = 0
  }

  public interface IField
  {
    string Name { get; }
    string AliasName { get; }
    esriFieldType Type { get; }
  }

  public interface IFields
  {
    int FieldCount { get; }
    IField get_Field(int Index);
    int FindField(string Name);
  }

  public interface IFieldInfo
  {
    string Alias { get; set; }
  }

  public interface ITableFields
  {
    int FieldCount { get; }
    IField get_Field(int Index);
    IFieldInfo get_FieldInfo(int Index);
  }

  public interface IRow
  {
    int OID { get; }
    IFields Fields { get; }
    object get_Value(int Index);
  }

  public interface IObject : IRow
  {
  }

  public interface IFeature : IObject
  {
    IGeometry Shape { get; set; }
    IGeometry ShapeCopy { get; }
    IEnvelope Extent { get; }
  }

  public interface IFeatureBuffer
  {
    IGeometry Shape { get; set; }
    void set_Value(int Index, object Value);
  }

  public interface ICursor
  {
    IFields Fields { get; }
    IRow NextRow();
  }

  public interface IFeatureCursor
  {
    int FindField(string Name);
    IFeature NextFeature();
    object InsertFeature(IFeatureBuffer buffer);
    void DeleteFeature();
  }

  public interface IQueryFilter
  {
    string WhereClause { get; set; }
  }

  public interface ISpatialFilter : IQueryFilter
  {
    IGeometry Geometry { get; set; }
    esriSpatialRelEnum SpatialRel { get; set; }
  }

  public interface ITable
  {
    IFields Fields { get; }
    int FindField(string Name);
    ICursor Search(IQueryFilter QueryFilter, bool Recycling);
  }

  public interface IFeatureClass
  {
    esriGeometryType ShapeType { get; }
    IFeatureCursor Insert(bool useBuffering);
    IFeatureBuffer CreateFeatureBuffer();
    IFeatureCursor Update(IQueryFilter filter, bool Recycling);
  }

  public interface IEnumIDs
  {
    int Next();
    void Reset();
  }

  public interface ISelectionSet
  {
    int Count { get; }
    IEnumIDs IDs { get; }
    void Add(int OID);
    void Search(IQueryFilter QueryFilter, bool Recycling, out ICursor Cursor);
  }

  public interface IGeoDataset
  {
    ISpatialReference SpatialReference { get; }
    IEnvelope Extent { get; }
  }

  public interface IWorkspaceName
  {
    esriWorkspaceType Type { get; }
    string PathName { get; }
  }

  public interface IDatasetName : IName
  {
    string Name { get; }
    string Category { get; }
    IWorkspaceName WorkspaceName { get; }
  }

  public interface IPnt
  {
    double X { get; set; }
    double Y { get; set; }
    void SetCoords(double X, double Y);
  }

  public interface ITin
  {
  }

  public interface ITinNode
  {
    double X { get; }
    double Y { get; }
  }

  public class PntClass : IPnt
  {
    public double X { get; set; }
    public double Y { get; set; }

    public void SetCoords(double X, double Y)
    {
      this.X = X;
      this.Y = Y;
    }
  }

  public class QueryFilterClass : IQueryFilter
  {
    public string WhereClause { get; set; }
  }

  public class SpatialFilterClass : QueryFilterClass, ISpatialFilter
  {
    public IGeometry Geometry { get; set; }
    public esriSpatialRelEnum SpatialRel { get; set; }
  }

  public class FieldClass : IField, IFieldInfo
  {
    internal FieldClass(string name, esriFieldType type)
    {
      Name = name;
      Alias = name;
      Type = type;
    }

    public string Name { get; private set; }
    public string Alias { get; set; }
    public esriFieldType Type { get; private set; }

    public string AliasName
    {
      get { return Alias; }
    }
  }

  public class FieldsClass : IFields
  {
    internal readonly List<FieldClass> List = new List<FieldClass>();

    public int FieldCount
    {
      get { return List.Count; }
    }

    public IField get_Field(int Index)
    {
      return List[Index];
    }

    public int FindField(string Name)
    {
      return List.FindIndex(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase));
    }
  }

  public class WorkspaceNameClass : IWorkspaceName
  {
    public esriWorkspaceType Type { get; set; }
    public string PathName { get; set; }
  }

  public class DatasetNameClass : IDatasetName
  {
    public string Name { get; set; }
    public string Category { get; set; }
    public IWorkspaceName WorkspaceName { get; set; }
  }

  // A row of a shapefile feature class: field 0 is the OID (FID, 0-based record number), field
  // 1 the shape, the others the attributes.
  public class ShapefileFeature : IFeature, IFeatureBuffer
  {
    private readonly ShapefileFeatureClass _owner;
    internal readonly object[] Values;

    internal ShapefileFeature(ShapefileFeatureClass owner, int oid)
    {
      _owner = owner;
      OID = oid;
      Values = Enumerable.Repeat((object)DBNull.Value, owner.FieldList.FieldCount).ToArray();
    }

    public int OID { get; internal set; }

    public IGeometry Shape { get; set; }

    public IGeometry ShapeCopy
    {
      get { return Shape == null ? null : (IGeometry)((IClone)Shape).Clone(); }
    }

    public IEnvelope Extent
    {
      get { return Shape == null ? new EnvelopeClass() : Shape.Envelope; }
    }

    public IFields Fields
    {
      get { return _owner.FieldList; }
    }

    public object get_Value(int Index)
    {
      return Index == 0 ? OID : Index == 1 ? Shape : Values[Index];
    }

    public void set_Value(int Index, object Value)
    {
      if (Index == 0)
      {
        throw new ArgumentException("The OID field cannot be written.");
      }
      if (Index == 1)
      {
        Shape = (IGeometry)Value;
      }
      else
      {
        Values[Index] = Value ?? DBNull.Value;
      }
    }
  }

  public class FeatureCursorClass : IFeatureCursor, ICursor
  {
    private readonly ShapefileFeatureClass _owner;
    private readonly List<ShapefileFeature> _rows;
    private int _next;
    private ShapefileFeature _current;

    internal FeatureCursorClass(ShapefileFeatureClass owner, List<ShapefileFeature> rows)
    {
      _owner = owner;
      _rows = rows ?? new List<ShapefileFeature>();
    }

    public IFields Fields
    {
      get { return _owner.FieldList; }
    }

    public int FindField(string Name)
    {
      return _owner.FieldList.FindField(Name);
    }

    public IFeature NextFeature()
    {
      _current = _next < _rows.Count ? _rows[_next++] : null;
      return _current;
    }

    public IRow NextRow()
    {
      return NextFeature();
    }

    public object InsertFeature(IFeatureBuffer buffer)
    {
      return _owner.Add(buffer).OID;
    }

    public void DeleteFeature()
    {
      if (_current == null)
      {
        throw new InvalidOperationException("The cursor has no current feature.");
      }
      _owner.Rows.Remove(_current);
    }
  }

  public class EnumIDsClass : IEnumIDs
  {
    private readonly List<int> _ids;
    private int _next;

    internal EnumIDsClass(IEnumerable<int> ids)
    {
      _ids = ids.ToList();
    }

    public int Next()
    {
      return _next < _ids.Count ? _ids[_next++] : -1;
    }

    public void Reset()
    {
      _next = 0;
    }
  }

  public class SelectionSetClass : ISelectionSet
  {
    private readonly ShapefileFeatureClass _owner;
    internal readonly SortedSet<int> Ids = new SortedSet<int>();

    internal SelectionSetClass(ShapefileFeatureClass owner)
    {
      _owner = owner;
    }

    public int Count
    {
      get { return Ids.Count; }
    }

    public IEnumIDs IDs
    {
      get { return new EnumIDsClass(Ids); }
    }

    public void Add(int OID)
    {
      Ids.Add(OID);
    }

    public void Clear()
    {
      Ids.Clear();
    }

    public void Search(IQueryFilter QueryFilter, bool Recycling, out ICursor Cursor)
    {
      Cursor = _owner.Query(QueryFilter, null, Ids);
    }
  }

  // A feature class read whole from a shapefile (.shp/.dbf, .prj for its spatial reference).
  // Inserts and deletes change the rows in memory; the file is not written.
  public class ShapefileFeatureClass : IFeatureClass, ITable, IGeoDataset
  {
    internal readonly FieldsClass FieldList = new FieldsClass();
    internal readonly List<ShapefileFeature> Rows = new List<ShapefileFeature>();
    private int _nextOid;

    private ShapefileFeatureClass(string fileName)
    {
      FileName = fileName;
    }

    public string FileName { get; private set; }
    public esriGeometryType ShapeType { get; private set; }
    public ISpatialReference SpatialReference { get; private set; }

    public IFields Fields
    {
      get { return FieldList; }
    }

    public IEnvelope Extent
    {
      get
      {
        EnvelopeClass env = new EnvelopeClass { SpatialReference = SpatialReference };
        foreach (ShapefileFeature row in Rows.Where(r => r.Shape != null))
        {
          env.Union(row.Shape.Envelope);
        }
        return env;
      }
    }

    public static ShapefileFeatureClass Open(string shpPath)
    {
      ShapefileFeatureClass fc = new ShapefileFeatureClass(shpPath);
      fc.ShapeType = GeometryTypeOf(Shapefile.GetShapeType(shpPath));
      fc.FieldList.List.Add(new FieldClass("FID", esriFieldType.esriFieldTypeOID));
      fc.FieldList.List.Add(new FieldClass("Shape", esriFieldType.esriFieldTypeGeometry));
      using (var reader = Shapefile.OpenRead(shpPath))
      {
        fc.SpatialReference = SpatialReferenceClass.FromWkt(reader.Projection);
        foreach (DbfField field in reader.Fields)
        {
          fc.FieldList.List.Add(new FieldClass(field.Name, FieldTypeOf(field)));
        }
        bool deleted;
        for (int oid = 0; reader.Read(out deleted); oid++)
        {
          if (deleted)
          {
            continue;
          }
          ShapefileFeature row = new ShapefileFeature(fc, oid);
          if (reader.Geometry != null && !reader.Geometry.IsEmpty)
          {
            row.Shape = ToHostGeometry(reader.Geometry, fc.ShapeType);
            row.Shape.SpatialReference = fc.SpatialReference;
          }
          for (int i = 0; i < reader.Fields.Count; i++)
          {
            row.Values[i + 2] = ValueOf(reader.Fields[i], fc.FieldList.List[i + 2].Type);
          }
          fc.Rows.Add(row);
          fc._nextOid = oid + 1;
        }
      }
      return fc;
    }

    private static IGeometry ToHostGeometry(NG.Geometry geometry, esriGeometryType type)
    {
      IGeometry shape = Nts.To(geometry);
      if (type == esriGeometryType.esriGeometryMultipoint && shape is PointClass)
      {
        MultipointClass multi = new MultipointClass();
        IPoint point = (IPoint)shape;
        multi.AddPoints(1, ref point);
        shape = multi;
      }
      return shape;
    }

    private static esriGeometryType GeometryTypeOf(ShapeType type)
    {
      switch (type)
      {
        case NetTopologySuite.IO.Esri.ShapeType.Point:
        case NetTopologySuite.IO.Esri.ShapeType.PointM:
        case NetTopologySuite.IO.Esri.ShapeType.PointZM:
          return esriGeometryType.esriGeometryPoint;
        case NetTopologySuite.IO.Esri.ShapeType.MultiPoint:
        case NetTopologySuite.IO.Esri.ShapeType.MultiPointM:
        case NetTopologySuite.IO.Esri.ShapeType.MultiPointZM:
          return esriGeometryType.esriGeometryMultipoint;
        case NetTopologySuite.IO.Esri.ShapeType.PolyLine:
        case NetTopologySuite.IO.Esri.ShapeType.PolyLineM:
        case NetTopologySuite.IO.Esri.ShapeType.PolyLineZM:
          return esriGeometryType.esriGeometryPolyline;
        case NetTopologySuite.IO.Esri.ShapeType.Polygon:
        case NetTopologySuite.IO.Esri.ShapeType.PolygonM:
        case NetTopologySuite.IO.Esri.ShapeType.PolygonZM:
          return esriGeometryType.esriGeometryPolygon;
      }
      return esriGeometryType.esriGeometryNull;
    }

    private static esriFieldType FieldTypeOf(DbfField field)
    {
      switch (field.FieldType)
      {
        case DbfType.Numeric:
          if (field.NumericScale > 0 || field.Length > 9)
          {
            return esriFieldType.esriFieldTypeDouble;
          }
          return field.Length <= 4 ? esriFieldType.esriFieldTypeSmallInteger : esriFieldType.esriFieldTypeInteger;
        case DbfType.Float:
          return esriFieldType.esriFieldTypeDouble;
        case DbfType.Date:
          return esriFieldType.esriFieldTypeDate;
      }
      return esriFieldType.esriFieldTypeString;
    }

    private static object ValueOf(DbfField field, esriFieldType type)
    {
      object value = field.Value;
      if (value == null)
      {
        return DBNull.Value;
      }
      switch (type)
      {
        case esriFieldType.esriFieldTypeSmallInteger:
          return Convert.ToInt16(value, CultureInfo.InvariantCulture);
        case esriFieldType.esriFieldTypeInteger:
          return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        case esriFieldType.esriFieldTypeDouble:
          return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        case esriFieldType.esriFieldTypeDate:
          return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
      }
      return value is bool ? ((bool)value ? "T" : "F") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public int FindField(string Name)
    {
      return FieldList.FindField(Name);
    }

    /// <summary>
    /// Recycling is ignored: each row handed out is its own object from Rows, whereas a recycling
    /// cursor in the host reuses one row object for every NextRow call.
    /// </summary>
    public ICursor Search(IQueryFilter QueryFilter, bool Recycling)
    {
      return Query(QueryFilter, null, null);
    }

    /// <summary>
    /// useBuffering is ignored: each InsertFeature call adds its row to Rows at once, whereas the
    /// host holds buffered inserts until the cursor is flushed.
    /// </summary>
    public IFeatureCursor Insert(bool useBuffering)
    {
      return new FeatureCursorClass(this, null);
    }

    public IFeatureBuffer CreateFeatureBuffer()
    {
      return new ShapefileFeature(this, -1);
    }

    /// <summary>
    /// The cursor hands out the live ShapefileFeature objects held in Rows, so setting a row's
    /// Shape or values changes the feature class at once. In the host, edits made through an update
    /// cursor take effect only through UpdateFeature or Store.
    /// </summary>
    public IFeatureCursor Update(IQueryFilter filter, bool Recycling)
    {
      return Query(filter, null, null);
    }

    internal ShapefileFeature Add(IFeatureBuffer buffer)
    {
      ShapefileFeature source = (ShapefileFeature)buffer;
      ShapefileFeature row = new ShapefileFeature(this, _nextOid++) { Shape = source.Shape };
      Array.Copy(source.Values, row.Values, row.Values.Length);
      Rows.Add(row);
      return row;
    }

    // Rows passing the filter's where clause and spatial relation, the layer's definition
    // expression, and (for a selection) whose OID is among ids.
    internal FeatureCursorClass Query(IQueryFilter filter, string definition, ICollection<int> ids)
    {
      Func<ShapefileFeature, bool> where = WhereClause.Parse(filter == null ? null : filter.WhereClause, this);
      Func<ShapefileFeature, bool> defined = WhereClause.Parse(definition, this);
      Func<ShapefileFeature, bool> spatial = SpatialTest(filter as ISpatialFilter);
      return new FeatureCursorClass(this, Rows.Where(r => (ids == null || ids.Contains(r.OID)) && defined(r) && where(r) && spatial(r)).ToList());
    }

    private static Func<ShapefileFeature, bool> SpatialTest(ISpatialFilter filter)
    {
      if (filter == null || filter.Geometry == null)
      {
        return r => true;
      }
      var query = NetTopologySuite.Geometries.Prepared.PreparedGeometryFactory.Prepare(Nts.From(filter.Geometry));
      if (filter.SpatialRel == esriSpatialRelEnum.esriSpatialRelContains)
      {
        return r => r.Shape != null && query.Contains(Nts.From(r.Shape));
      }
      return r => r.Shape != null && query.Intersects(Nts.From(r.Shape));
    }
  }

  // Where clauses as the add-in and a user write them: comparisons (=, <>, !=, <, <=, >, >=),
  // LIKE with % and _, IN (...), IS [NOT] NULL, joined by AND, OR, NOT and parentheses. A field
  // is a bare name, [name] or "name" on the left; a text literal is 'text' or "text" on the right.
  internal class WhereClause
  {
    private readonly List<string> _tokens = new List<string>();
    private readonly ShapefileFeatureClass _table;
    private int _pos;

    private const string Token = @"\s*('([^']|'')*'|""([^""]|"""")*""|\[[^\]]*\]|-?\d+(\.\d+)?([eE][-+]?\d+)?|<>|!=|<=|>=|[=<>(),]|[^\s=<>!(),'""\[]+)";

    private WhereClause(string text, ShapefileFeatureClass table)
    {
      _table = table;
      int end = 0;
      foreach (Match m in Regex.Matches(text, Token))
      {
        if (m.Index != end)
        {
          break;
        }
        _tokens.Add(m.Groups[1].Value);
        end = m.Index + m.Length;
      }
      if (text.Substring(end).Trim().Length > 0)
      {
        throw new ArgumentException("Cannot read the where clause: " + text);
      }
    }

    /// <summary>
    /// Clauses outside the grammar described above, such as ones calling SQL functions like UPPER,
    /// throw ArgumentException here, whereas the host hands the clause to the data source's own
    /// SQL.
    /// </summary>
    public static Func<ShapefileFeature, bool> Parse(string text, ShapefileFeatureClass table)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        return r => true;
      }
      WhereClause parser = new WhereClause(text, table);
      Func<ShapefileFeature, bool> test = parser.Or();
      if (parser._pos != parser._tokens.Count)
      {
        throw new ArgumentException("Unexpected '" + parser._tokens[parser._pos] + "' in the where clause: " + text);
      }
      return test;
    }

    private string Peek
    {
      get { return _pos < _tokens.Count ? _tokens[_pos] : ""; }
    }

    private bool Accept(string token)
    {
      if (string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase))
      {
        _pos++;
        return true;
      }
      return false;
    }

    private void Expect(string token)
    {
      if (!Accept(token))
      {
        throw new ArgumentException("Expected '" + token + "' in the where clause.");
      }
    }

    private Func<ShapefileFeature, bool> Or()
    {
      Func<ShapefileFeature, bool> left = And();
      while (Accept("OR"))
      {
        Func<ShapefileFeature, bool> a = left, b = And();
        left = r => a(r) || b(r);
      }
      return left;
    }

    private Func<ShapefileFeature, bool> And()
    {
      Func<ShapefileFeature, bool> left = Not();
      while (Accept("AND"))
      {
        Func<ShapefileFeature, bool> a = left, b = Not();
        left = r => a(r) && b(r);
      }
      return left;
    }

    private Func<ShapefileFeature, bool> Not()
    {
      if (Accept("NOT"))
      {
        Func<ShapefileFeature, bool> inner = Not();
        return r => !inner(r);
      }
      if (Accept("("))
      {
        Func<ShapefileFeature, bool> inner = Or();
        Expect(")");
        return inner;
      }
      return Predicate();
    }

    private Func<ShapefileFeature, bool> Predicate()
    {
      string name = _tokens.Count > _pos ? _tokens[_pos++] : "";
      if (name.StartsWith("[") || name.StartsWith("\""))
      {
        name = name.Substring(1, name.Length - 2);
      }
      int index = _table.FindField(name);
      if (index < 0)
      {
        throw new ArgumentException("The where clause names an unknown field: " + name);
      }
      Func<ShapefileFeature, object> field = r => r.get_Value(index);
      if (Accept("IS"))
      {
        bool not = Accept("NOT");
        Expect("NULL");
        return r => (field(r) is DBNull || field(r) == null) != not;
      }
      bool negate = Accept("NOT");
      if (Accept("IN"))
      {
        Expect("(");
        List<Func<ShapefileFeature, object>> values = new List<Func<ShapefileFeature, object>> { Operand() };
        while (Accept(","))
        {
          values.Add(Operand());
        }
        Expect(")");
        return r => values.Any(v => Compare(field(r), v(r)) == 0) != negate;
      }
      if (Accept("LIKE"))
      {
        Func<ShapefileFeature, object> pattern = Operand();
        return r => (!(field(r) is DBNull) && Regex.IsMatch(Convert.ToString(field(r), CultureInfo.InvariantCulture),
          "^" + Regex.Escape(Convert.ToString(pattern(r))).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.Singleline)) != negate;
      }
      string op = _pos < _tokens.Count ? _tokens[_pos++] : "";
      Func<ShapefileFeature, object> right = Operand();
      switch (op)
      {
        case "=": return r => Compare(field(r), right(r)) == 0;
        case "<>":
        case "!=": return r => { int? c = Compare(field(r), right(r)); return c != null && c != 0; };
        case "<": return r => Compare(field(r), right(r)) < 0;
        case "<=": return r => Compare(field(r), right(r)) <= 0;
        case ">": return r => Compare(field(r), right(r)) > 0;
        case ">=": return r => Compare(field(r), right(r)) >= 0;
      }
      throw new ArgumentException("Unknown operator '" + op + "' in the where clause.");
    }

    private Func<ShapefileFeature, object> Operand()
    {
      string token = _tokens.Count > _pos ? _tokens[_pos++] : "";
      if (token.StartsWith("'") || token.StartsWith("\""))
      {
        string text = token.Substring(1, token.Length - 2).Replace(token.Substring(0, 1) + token.Substring(0, 1), token.Substring(0, 1));
        return r => text;
      }
      double number;
      if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
      {
        return r => number;
      }
      if (token.StartsWith("["))
      {
        token = token.Substring(1, token.Length - 2);
      }
      int index = _table.FindField(token);
      if (index < 0)
      {
        throw new ArgumentException("Cannot read '" + token + "' in the where clause.");
      }
      return r => r.get_Value(index);
    }

    // Null when either side is null (SQL's unknown); numbers compare as numbers, dates as dates,
    // anything else as text.
    private static int? Compare(object a, object b)
    {
      if (a == null || b == null || a is DBNull || b is DBNull)
      {
        return null;
      }
      double x, y;
      if (!(a is string) && !(a is DateTime) && double.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out y))
      {
        x = Convert.ToDouble(a, CultureInfo.InvariantCulture);
        return x.CompareTo(y);
      }
      if (a is DateTime)
      {
        return ((DateTime)a).CompareTo(Convert.ToDateTime(b, CultureInfo.InvariantCulture));
      }
      return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
    }
  }

  public class TinNodeClass : ITinNode
  {
    internal TinNodeClass(double x, double y, double z)
    {
      X = x;
      Y = y;
      Z = z;
    }

    public double X { get; private set; }
    public double Y { get; private set; }
    public double Z { get; private set; }
  }

  // A TIN made by Delaunay triangulation of the points (with Z) of a point shapefile; get_Z
  // interpolates linearly on the triangle holding (x, y) and is NaN outside the hull.
  public class TinClass : ITin, IFunctionalSurface, IGeoDataset
  {
    internal readonly List<NG.Polygon> Triangles = new List<NG.Polygon>();
    private readonly NetTopologySuite.Index.Strtree.STRtree<NG.Polygon> _index = new NetTopologySuite.Index.Strtree.STRtree<NG.Polygon>();
    private readonly Dictionary<NG.Coordinate, double> _heights = new Dictionary<NG.Coordinate, double>();

    public List<TinNodeClass> Nodes { get; private set; }
    public ISpatialReference SpatialReference { get; private set; }

    public IEnvelope Extent
    {
      get
      {
        EnvelopeClass env = new EnvelopeClass { SpatialReference = SpatialReference };
        foreach (TinNodeClass node in Nodes)
        {
          env.Include(node.X, node.Y, node.Z);
        }
        return env;
      }
    }

    public static TinClass FromPointShapefile(string shpPath)
    {
      ShapefileFeatureClass points = ShapefileFeatureClass.Open(shpPath);
      TinClass tin = new TinClass { SpatialReference = points.SpatialReference, Nodes = new List<TinNodeClass>() };
      foreach (ShapefileFeature row in points.Rows.Where(r => r.Shape is IPointCollection || r.Shape is IPoint))
      {
        IPointCollection collection = row.Shape as IPointCollection;
        int count = collection == null ? 1 : collection.PointCount;
        for (int i = 0; i < count; i++)
        {
          IPoint p = collection == null ? (IPoint)row.Shape : collection.get_Point(i);
          NG.Coordinate key = new NG.Coordinate(p.X, p.Y);
          if (!double.IsNaN(p.Z) && !tin._heights.ContainsKey(key))
          {
            tin._heights[key] = p.Z;
            tin.Nodes.Add(new TinNodeClass(p.X, p.Y, p.Z));
          }
        }
      }
      if (tin.Nodes.Count < 3)
      {
        throw new ArgumentException("A TIN needs at least three points with Z values: " + shpPath);
      }
      var builder = new NetTopologySuite.Triangulate.DelaunayTriangulationBuilder();
      builder.SetSites(tin._heights.Keys.ToList());
      NG.Geometry triangles = builder.GetTriangles(Nts.Factory);
      for (int i = 0; i < triangles.NumGeometries; i++)
      {
        NG.Polygon triangle = (NG.Polygon)triangles.GetGeometryN(i);
        tin.Triangles.Add(triangle);
        tin._index.Insert(triangle.EnvelopeInternal, triangle);
      }
      return tin;
    }

    public double get_Z(double X, double Y)
    {
      foreach (NG.Polygon triangle in _index.Query(new NG.Envelope(X - 1e-6, X + 1e-6, Y - 1e-6, Y + 1e-6)))
      {
        NG.Coordinate[] c = triangle.Shell.Coordinates;
        double d = (c[1].Y - c[2].Y) * (c[0].X - c[2].X) + (c[2].X - c[1].X) * (c[0].Y - c[2].Y);
        double a = ((c[1].Y - c[2].Y) * (X - c[2].X) + (c[2].X - c[1].X) * (Y - c[2].Y)) / d;
        double b = ((c[2].Y - c[0].Y) * (X - c[2].X) + (c[0].X - c[2].X) * (Y - c[2].Y)) / d;
        const double eps = -1e-9;
        if (a >= eps && b >= eps && 1 - a - b >= eps)
        {
          return a * Height(c[0]) + b * Height(c[1]) + (1 - a - b) * Height(c[2]);
        }
      }
      return double.NaN;
    }

    private double Height(NG.Coordinate c)
    {
      return _heights[new NG.Coordinate(c.X, c.Y)];
    }
  }
}
