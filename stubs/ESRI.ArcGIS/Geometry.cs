// Stand-in for the GIS host's API (Geometry), written from the add-in's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using NG = NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using ProjNet.IO.CoordinateSystems;

namespace ESRI.ArcGIS.Geometry
{
  public enum esriGeometryType
  {
    esriGeometryNull = 0,
    esriGeometryPoint = 1,
    esriGeometryMultipoint = 2,
    esriGeometryPolyline = 3,
    esriGeometryPolygon = 4,
    esriGeometryEnvelope = 5,
    esriGeometryPath = 6,
    esriGeometryRing = 11,
    esriGeometryLine = 13
  }

  public enum esriSegmentExtension
  {
    esriNoExtension = 0
  }

  public struct WKSPoint
  {
    public double X;
    public double Y;
  }

  public struct WKSPointZ
  {
    public double X;
    public double Y;
    public double Z;
  }

  public interface ISpatialReference
  {
    string Name { get; }
  }

  public interface ILinearUnit
  {
    string Name { get; }
    double MetersPerUnit { get; }
  }

  public interface IProjectedCoordinateSystem : ISpatialReference
  {
    ILinearUnit CoordinateUnit { get; }
    void Forward(int Count, ref WKSPoint points);
    void Inverse(int Count, ref WKSPoint points);
  }

  public interface IGeometry
  {
    esriGeometryType GeometryType { get; }
    IEnvelope Envelope { get; }
    bool IsEmpty { get; }
    ISpatialReference SpatialReference { get; set; }
  }

  public interface IEnvelope : IGeometry
  {
    double XMin { get; set; }
    double YMin { get; set; }
    double XMax { get; set; }
    double YMax { get; set; }
    double ZMin { get; set; }
    double ZMax { get; set; }
    double Width { get; }
    double Height { get; }
    IPoint LowerLeft { get; set; }
    IPoint UpperRight { get; set; }
    void PutCoords(double XMin, double YMin, double XMax, double YMax);
    void Union(IEnvelope inEnvelope);
  }

  public interface IPoint : IGeometry
  {
    double X { get; set; }
    double Y { get; set; }
    double Z { get; set; }
    void PutCoords(double X, double Y);
  }

  public interface IPointCollection
  {
    int PointCount { get; }
    IPoint get_Point(int i);
    void AddPoints(int Count, ref IPoint newPoints);
  }

  public interface IPointCollection4 : IPointCollection
  {
  }

  public interface IGeometryCollection
  {
    int GeometryCount { get; }
    IGeometry get_Geometry(int Index);
  }

  public interface ICurve : IGeometry
  {
    double Length { get; }
    void QueryPoint(esriSegmentExtension extension, double DistanceAlongCurve, bool asRatio, IPoint outPoint);
  }

  public interface IPolycurve : ICurve
  {
  }

  public interface IPolyline : IPolycurve
  {
  }

  public interface IPolygon : IPolycurve
  {
    void Close();
  }

  public interface ILine : ICurve
  {
    void PutCoords(IPoint from, IPoint to);
  }

  public interface IArea
  {
    double Area { get; }
    IPoint Centroid { get; }
  }

  public interface IRelationalOperator
  {
    bool Contains(IGeometry other);
  }

  public interface ITopologicalOperator
  {
    void Clip(IEnvelope clipperEnvelope);
  }

  public interface IFunctionalSurface
  {
    double get_Z(double X, double Y);
  }

  [ComImport, Guid("5b0e2c6d-91a4-4f38-b7e2-0c9d3a6f5e21"), CoClass(typeof(PolylineClass))]
  public interface Polyline : IPolyline
  {
  }

  public abstract class GeometryClass : IGeometry, IClone, IRelationalOperator
  {
    public ISpatialReference SpatialReference { get; set; }
    public abstract esriGeometryType GeometryType { get; }
    public abstract bool IsEmpty { get; }
    public abstract IClone Clone();
    internal abstract NG.Geometry ToNts();

    public virtual IEnvelope Envelope
    {
      get
      {
        EnvelopeClass env = new EnvelopeClass { SpatialReference = SpatialReference };
        foreach (NG.Coordinate c in ToNts().Coordinates)
        {
          env.Include(c.X, c.Y, c.Z);
        }
        return env;
      }
    }

    public bool Contains(IGeometry other)
    {
      return ToNts().Contains(Nts.From(other));
    }
  }

  public class PointClass : GeometryClass, IPoint
  {
    public PointClass()
    {
      X = Y = Z = double.NaN;
    }

    internal PointClass(double x, double y, double z)
    {
      X = x;
      Y = y;
      Z = z;
    }

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public override esriGeometryType GeometryType
    {
      get { return esriGeometryType.esriGeometryPoint; }
    }

    public override bool IsEmpty
    {
      get { return double.IsNaN(X) || double.IsNaN(Y); }
    }

    public void PutCoords(double X, double Y)
    {
      this.X = X;
      this.Y = Y;
    }

    public override IClone Clone()
    {
      return new PointClass(X, Y, Z) { SpatialReference = SpatialReference };
    }

    internal static PointClass Copy(IPoint p)
    {
      return new PointClass(p.X, p.Y, p.Z);
    }

    internal override NG.Geometry ToNts()
    {
      return IsEmpty ? Nts.Factory.CreatePoint() : Nts.Factory.CreatePoint(Nts.Coord(X, Y, Z));
    }
  }

  public class EnvelopeClass : GeometryClass, IEnvelope
  {
    public EnvelopeClass()
    {
      XMin = YMin = XMax = YMax = ZMin = ZMax = double.NaN;
    }

    public double XMin { get; set; }
    public double YMin { get; set; }
    public double XMax { get; set; }
    public double YMax { get; set; }
    public double ZMin { get; set; }
    public double ZMax { get; set; }

    public double Width
    {
      get { return XMax - XMin; }
    }

    public double Height
    {
      get { return YMax - YMin; }
    }

    public override esriGeometryType GeometryType
    {
      get { return esriGeometryType.esriGeometryEnvelope; }
    }

    public override bool IsEmpty
    {
      get { return double.IsNaN(XMin) || double.IsNaN(YMin) || double.IsNaN(XMax) || double.IsNaN(YMax); }
    }

    public IPoint LowerLeft
    {
      get { return new PointClass(XMin, YMin, ZMin) { SpatialReference = SpatialReference }; }
      set { XMin = value.X; YMin = value.Y; }
    }

    public IPoint UpperRight
    {
      get { return new PointClass(XMax, YMax, ZMax) { SpatialReference = SpatialReference }; }
      set { XMax = value.X; YMax = value.Y; }
    }

    public override IEnvelope Envelope
    {
      get { return (IEnvelope)Clone(); }
    }

    public void PutCoords(double XMin, double YMin, double XMax, double YMax)
    {
      this.XMin = Math.Min(XMin, XMax);
      this.XMax = Math.Max(XMin, XMax);
      this.YMin = Math.Min(YMin, YMax);
      this.YMax = Math.Max(YMin, YMax);
    }

    public void Union(IEnvelope inEnvelope)
    {
      if (inEnvelope == null || inEnvelope.IsEmpty)
      {
        return;
      }
      Include(inEnvelope.XMin, inEnvelope.YMin, inEnvelope.ZMin);
      Include(inEnvelope.XMax, inEnvelope.YMax, inEnvelope.ZMax);
    }

    internal void Include(double x, double y, double z)
    {
      bool empty = IsEmpty;
      XMin = empty ? x : Math.Min(XMin, x);
      XMax = empty ? x : Math.Max(XMax, x);
      YMin = empty ? y : Math.Min(YMin, y);
      YMax = empty ? y : Math.Max(YMax, y);
      if (!double.IsNaN(z))
      {
        ZMin = double.IsNaN(ZMin) ? z : Math.Min(ZMin, z);
        ZMax = double.IsNaN(ZMax) ? z : Math.Max(ZMax, z);
      }
    }

    public override IClone Clone()
    {
      return new EnvelopeClass { XMin = XMin, YMin = YMin, XMax = XMax, YMax = YMax, ZMin = ZMin, ZMax = ZMax, SpatialReference = SpatialReference };
    }

    internal override NG.Geometry ToNts()
    {
      return IsEmpty ? (NG.Geometry)Nts.Factory.CreatePolygon() : Nts.Factory.ToGeometry(new NG.Envelope(XMin, XMax, YMin, YMax));
    }
  }

  public class LineClass : GeometryClass, ILine
  {
    private PointClass _from, _to;

    public override esriGeometryType GeometryType
    {
      get { return esriGeometryType.esriGeometryLine; }
    }

    public override bool IsEmpty
    {
      get { return _from == null; }
    }

    public double Length
    {
      get { return IsEmpty ? 0 : Nts.Length(new List<PointClass> { _from, _to }); }
    }

    public void PutCoords(IPoint from, IPoint to)
    {
      _from = PointClass.Copy(from);
      _to = PointClass.Copy(to);
    }

    public void QueryPoint(esriSegmentExtension extension, double DistanceAlongCurve, bool asRatio, IPoint outPoint)
    {
      Nts.QueryPoint(new[] { new List<PointClass> { _from, _to } }, DistanceAlongCurve, asRatio, outPoint);
    }

    public override IClone Clone()
    {
      LineClass line = new LineClass { SpatialReference = SpatialReference };
      if (!IsEmpty)
      {
        line.PutCoords(_from, _to);
      }
      return line;
    }

    internal override NG.Geometry ToNts()
    {
      return IsEmpty ? Nts.Factory.CreateLineString() : Nts.Factory.CreateLineString(new[] { Nts.Coord(_from), Nts.Coord(_to) });
    }
  }

  // Point collections with parts: a polyline's paths, a polygon's rings, a multipoint's points
  // (one part). A part returned by get_Geometry shares its points with the whole.
  public abstract class PartsGeometryClass : GeometryClass, IPointCollection4, IGeometryCollection, ITopologicalOperator
  {
    internal List<List<PointClass>> Parts = new List<List<PointClass>>();

    public override bool IsEmpty
    {
      get { return PointCount == 0; }
    }

    public int PointCount
    {
      get { return Parts.Sum(p => p.Count); }
    }

    public override IEnvelope Envelope
    {
      get
      {
        EnvelopeClass env = new EnvelopeClass { SpatialReference = SpatialReference };
        foreach (PointClass p in Parts.SelectMany(p => p))
        {
          env.Include(p.X, p.Y, p.Z);
        }
        return env;
      }
    }

    public virtual int GeometryCount
    {
      get { return Parts.Count; }
    }

    public IPoint get_Point(int i)
    {
      foreach (List<PointClass> part in Parts)
      {
        if (i < part.Count)
        {
          return (IPoint)part[i].Clone();
        }
        i -= part.Count;
      }
      throw new ArgumentOutOfRangeException("i");
    }

    public void AddPoints(int Count, ref IPoint newPoints)
    {
      if (Parts.Count == 0)
      {
        Parts.Add(new List<PointClass>());
      }
      // Only the one point that newPoints refers to is appended, to the last part, and Count is
      // ignored in this stub, unlike ArcObjects, where AddPoints adds Count points read from the
      // array that starts at newPoints.
      Parts[Parts.Count - 1].Add(PointClass.Copy(newPoints));
    }

    public abstract IGeometry get_Geometry(int Index);

    public double Length
    {
      get { return Parts.Sum(p => Nts.Length(p)); }
    }

    public void QueryPoint(esriSegmentExtension extension, double DistanceAlongCurve, bool asRatio, IPoint outPoint)
    {
      Nts.QueryPoint(Parts, DistanceAlongCurve, asRatio, outPoint);
    }

    public void Clip(IEnvelope clipperEnvelope)
    {
      Parts = Nts.PartsOf(ToNts().Intersection(Nts.From(clipperEnvelope)), ToNts().Dimension);
    }

    protected T CloneInto<T>(T copy) where T : PartsGeometryClass
    {
      copy.SpatialReference = SpatialReference;
      copy.Parts = Parts.Select(p => p.Select(pt => PointClass.Copy(pt)).ToList()).ToList();
      return copy;
    }
  }

  public class MultipointClass : PartsGeometryClass
  {
    public override esriGeometryType GeometryType
    {
      get { return esriGeometryType.esriGeometryMultipoint; }
    }

    public override int GeometryCount
    {
      get { return PointCount; }
    }

    public override IGeometry get_Geometry(int Index)
    {
      return get_Point(Index);
    }

    public override IClone Clone()
    {
      return CloneInto(new MultipointClass());
    }

    internal override NG.Geometry ToNts()
    {
      return Nts.Factory.CreateMultiPoint(Parts.SelectMany(p => p).Select(p => Nts.Factory.CreatePoint(Nts.Coord(p))).ToArray());
    }
  }

  public class PolylineClass : PartsGeometryClass, Polyline
  {
    public override esriGeometryType GeometryType
    {
      get { return esriGeometryType.esriGeometryPolyline; }
    }

    public override IGeometry get_Geometry(int Index)
    {
      return new PathClass(Parts[Index]) { SpatialReference = SpatialReference };
    }

    public override IClone Clone()
    {
      return CloneInto(new PolylineClass());
    }

    internal override NG.Geometry ToNts()
    {
      NG.LineString[] lines = Parts.Where(p => p.Count > 1).Select(p => Nts.Factory.CreateLineString(p.Select(Nts.Coord).ToArray())).ToArray();
      return lines.Length == 1 ? (NG.Geometry)lines[0] : Nts.Factory.CreateMultiLineString(lines);
    }
  }

  public class PolygonClass : PartsGeometryClass, IPolygon, IArea
  {
    public override esriGeometryType GeometryType
    {
      get { return esriGeometryType.esriGeometryPolygon; }
    }

    public double Area
    {
      get { return ToNts().Area; }
    }

    public IPoint Centroid
    {
      get
      {
        NG.Point c = ToNts().Centroid;
        return c.IsEmpty ? new PointClass() : new PointClass(c.X, c.Y, double.NaN) { SpatialReference = SpatialReference };
      }
    }

    public void Close()
    {
      foreach (List<PointClass> ring in Parts)
      {
        if (ring.Count > 0 && (ring[0].X != ring[ring.Count - 1].X || ring[0].Y != ring[ring.Count - 1].Y))
        {
          ring.Add(PointClass.Copy(ring[0]));
        }
      }
    }

    public override IGeometry get_Geometry(int Index)
    {
      return new RingClass(Parts[Index]) { SpatialReference = SpatialReference };
    }

    public override IClone Clone()
    {
      return CloneInto(new PolygonClass());
    }

    internal override NG.Geometry ToNts()
    {
      return Nts.Polygon(Parts);
    }
  }

  public class PathClass : PartsGeometryClass, ICurve
  {
    internal PathClass(List<PointClass> points)
    {
      Parts.Add(points);
    }

    public override esriGeometryType GeometryType
    {
      get { return esriGeometryType.esriGeometryPath; }
    }

    public override IGeometry get_Geometry(int Index)
    {
      return this;
    }

    public override IClone Clone()
    {
      return CloneInto(new PathClass(new List<PointClass>()));
    }

    internal override NG.Geometry ToNts()
    {
      return Parts[0].Count > 1 ? Nts.Factory.CreateLineString(Parts[0].Select(Nts.Coord).ToArray()) : Nts.Factory.CreateLineString();
    }
  }

  public class RingClass : PartsGeometryClass, ICurve
  {
    internal RingClass(List<PointClass> points)
    {
      Parts.Add(points);
    }

    public override esriGeometryType GeometryType
    {
      get { return esriGeometryType.esriGeometryRing; }
    }

    public override IGeometry get_Geometry(int Index)
    {
      return this;
    }

    public override IClone Clone()
    {
      return CloneInto(new RingClass(new List<PointClass>()));
    }

    internal override NG.Geometry ToNts()
    {
      return Nts.Polygon(Parts);
    }
  }

  // Conversions between these geometries and NetTopologySuite's, and the curve walks.
  internal static class Nts
  {
    public static readonly NG.GeometryFactory Factory = new NG.GeometryFactory();

    public static NG.Coordinate Coord(double x, double y, double z)
    {
      return double.IsNaN(z) ? new NG.Coordinate(x, y) : new NG.CoordinateZ(x, y, z);
    }

    public static NG.Coordinate Coord(IPoint p)
    {
      return Coord(p.X, p.Y, p.Z);
    }

    public static NG.Geometry From(IGeometry g)
    {
      if (g is GeometryClass)
      {
        return ((GeometryClass)g).ToNts();
      }
      if (g is IPoint)
      {
        return Factory.CreatePoint(Coord((IPoint)g));
      }
      IEnvelope e = g is IEnvelope ? (IEnvelope)g : g.Envelope;
      return e.IsEmpty ? (NG.Geometry)Factory.CreatePolygon() : Factory.ToGeometry(new NG.Envelope(e.XMin, e.XMax, e.YMin, e.YMax));
    }

    public static IGeometry To(NG.Geometry g)
    {
      if (g is NG.Point)
      {
        return new PointClass(((NG.Point)g).X, ((NG.Point)g).Y, ((NG.Point)g).Coordinate.Z);
      }
      PartsGeometryClass result = g.Dimension == NG.Dimension.Point ? new MultipointClass()
        : g.Dimension == NG.Dimension.Curve ? (PartsGeometryClass)new PolylineClass() : new PolygonClass();
      result.Parts = PartsOf(g, g.Dimension);
      return result;
    }

    // Polygon rings come out as the host keeps them: outer rings clockwise, holes anticlockwise.
    public static List<List<PointClass>> PartsOf(NG.Geometry g, NG.Dimension dimension)
    {
      List<List<PointClass>> parts = new List<List<PointClass>>();
      for (int i = 0; i < g.NumGeometries; i++)
      {
        NG.Geometry item = g.GetGeometryN(i);
        if (item is NG.GeometryCollection)
        {
          parts.AddRange(PartsOf(item, dimension));
        }
        else if (item.IsEmpty || item.Dimension != dimension)
        {
          continue;
        }
        else if (item is NG.Polygon)
        {
          NG.Polygon polygon = (NG.Polygon)item;
          parts.Add(Ring(polygon.Shell.Coordinates, false));
          parts.AddRange(polygon.Holes.Select(h => Ring(h.Coordinates, true)));
        }
        else if (dimension == NG.Dimension.Point && parts.Count > 0)
        {
          parts[0].Add(Points(item.Coordinates)[0]);
        }
        else
        {
          parts.Add(Points(item.Coordinates));
        }
      }
      return parts;
    }

    private static List<PointClass> Ring(NG.Coordinate[] coords, bool counterClockwise)
    {
      List<PointClass> ring = Points(coords);
      if (NetTopologySuite.Algorithm.Orientation.IsCCW(coords) != counterClockwise)
      {
        ring.Reverse();
      }
      return ring;
    }

    private static List<PointClass> Points(NG.Coordinate[] coords)
    {
      return coords.Select(c => new PointClass(c.X, c.Y, c.Z)).ToList();
    }

    // Clockwise rings are outer rings and anticlockwise ones holes of the outer ring holding them;
    // when all rings turn the same way each is an outer ring.
    public static NG.Geometry Polygon(List<List<PointClass>> parts)
    {
      List<NG.LinearRing> rings = new List<NG.LinearRing>();
      foreach (List<PointClass> part in parts)
      {
        List<NG.Coordinate> coords = part.Select(Coord).ToList();
        if (coords.Count > 0 && !coords[0].Equals2D(coords[coords.Count - 1]))
        {
          coords.Add(coords[0]);
        }
        if (coords.Count >= 4)
        {
          rings.Add(Factory.CreateLinearRing(coords.ToArray()));
        }
      }
      List<NG.LinearRing> shells = rings.Where(r => !r.IsCCW).ToList();
      List<NG.LinearRing> holes = rings.Where(r => r.IsCCW).ToList();
      if (shells.Count == 0)
      {
        shells = holes;
        holes = new List<NG.LinearRing>();
      }
      List<NG.Polygon> polygons = new List<NG.Polygon>();
      foreach (NG.LinearRing shell in shells)
      {
        NG.Polygon outer = Factory.CreatePolygon(shell);
        NG.LinearRing[] inner = holes.Where(h => outer.Contains(Factory.CreatePoint(h.GetCoordinateN(0)))).ToArray();
        holes = holes.Except(inner).ToList();
        polygons.Add(Factory.CreatePolygon(shell, inner));
      }
      polygons.AddRange(holes.Select(h => Factory.CreatePolygon(h)));
      return polygons.Count == 1 ? (NG.Geometry)polygons[0] : Factory.CreateMultiPolygon(polygons.ToArray());
    }

    public static double Length(List<PointClass> points)
    {
      double length = 0;
      for (int i = 1; i < points.Count; i++)
      {
        length += Distance(points[i - 1], points[i]);
      }
      return length;
    }

    private static double Distance(PointClass a, PointClass b)
    {
      return Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
    }

    // Walks the parts in order; distances beyond either end give the end point.
    public static void QueryPoint(IEnumerable<List<PointClass>> parts, double distance, bool asRatio, IPoint outPoint)
    {
      List<List<PointClass>> list = parts.Where(p => p.Count > 0).ToList();
      if (asRatio)
      {
        distance *= list.Sum(p => Length(p));
      }
      PointClass last = null;
      foreach (List<PointClass> part in list)
      {
        for (int i = 1; i < part.Count; i++)
        {
          double d = Distance(part[i - 1], part[i]);
          if (distance <= d)
          {
            double t = d == 0 || distance < 0 ? 0 : distance / d;
            outPoint.X = part[i - 1].X + t * (part[i].X - part[i - 1].X);
            outPoint.Y = part[i - 1].Y + t * (part[i].Y - part[i - 1].Y);
            outPoint.Z = part[i - 1].Z + t * (part[i].Z - part[i - 1].Z);
            return;
          }
          distance -= d;
        }
        last = part[part.Count - 1];
      }
      if (last != null)
      {
        outPoint.X = last.X;
        outPoint.Y = last.Y;
        outPoint.Z = last.Z;
      }
    }
  }

  public class SpatialReferenceClass : ISpatialReference
  {
    internal SpatialReferenceClass(string name, string wkt)
    {
      Name = name;
      Wkt = wkt;
    }

    public string Name { get; private set; }

    public string Wkt { get; private set; }

    // Reads the WKT of a .prj file; projected systems get Forward/Inverse, others stay plain.
    public static ISpatialReference FromWkt(string wkt)
    {
      if (string.IsNullOrWhiteSpace(wkt))
      {
        return null;
      }
      IInfo info;
      try
      {
        info = CoordinateSystemWktReader.Parse(wkt);
      }
      catch (Exception)
      {
        return new SpatialReferenceClass("Unknown", wkt);
      }
      if (info is ProjectedCoordinateSystem)
      {
        return new ProjectedCoordinateSystemClass((ProjectedCoordinateSystem)info, wkt);
      }
      return new SpatialReferenceClass(info.Name, wkt);
    }
  }

  // Forward takes geographic coordinates in the units of the system's own geographic system
  // (degrees for the usual .prj files) and Inverse gives them back.
  public class ProjectedCoordinateSystemClass : SpatialReferenceClass, IProjectedCoordinateSystem
  {
    private readonly MathTransform _forward;
    private readonly MathTransform _inverse;

    internal ProjectedCoordinateSystemClass(ProjectedCoordinateSystem system, string wkt) : base(system.Name, wkt)
    {
      _forward = new CoordinateTransformationFactory().CreateFromCoordinateSystems(system.GeographicCoordinateSystem, system).MathTransform;
      _inverse = _forward.Inverse();
      CoordinateUnit = new LinearUnitClass(system.LinearUnit.Name, system.LinearUnit.MetersPerUnit);
    }

    public ILinearUnit CoordinateUnit { get; private set; }

    public void Forward(int Count, ref WKSPoint points)
    {
      // Only the single WKSPoint passed by ref is projected and Count is ignored in this stub,
      // unlike ArcObjects, where Forward projects Count points from the array that starts at
      // points.
      _forward.Transform(ref points.X, ref points.Y);
    }

    public void Inverse(int Count, ref WKSPoint points)
    {
      // As with Forward, only the one WKSPoint passed by ref is unprojected and Count is ignored
      // here, unlike ArcObjects, where Inverse converts Count points from the array that starts at
      // points.
      _inverse.Transform(ref points.X, ref points.Y);
    }
  }

  public class LinearUnitClass : ILinearUnit
  {
    internal LinearUnitClass(string name, double metersPerUnit)
    {
      Name = name;
      MetersPerUnit = metersPerUnit;
    }

    public string Name { get; private set; }

    public double MetersPerUnit { get; private set; }
  }
}
