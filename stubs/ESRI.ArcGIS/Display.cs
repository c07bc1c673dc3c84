// Stand-in for the GIS host's API (Display), written from the add-in's callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
  public interface IColor
  {
  }

  public interface IRgbColor : IColor
  {
    int Red { get; set; }
    int Green { get; set; }
    int Blue { get; set; }
    byte Transparency { get; set; }
  }

  public interface ISymbol
  {
  }

  public interface ILineSymbol : ISymbol
  {
    double Width { get; set; }
    IColor Color { get; set; }
  }

  public interface ISimpleLineSymbol : ILineSymbol
  {
  }

  [ComImport, Guid("c41d8e27-3a9b-4f6e-8d12-7b5a0e9c4f33"), CoClass(typeof(SimpleLineSymbolClass))]
  public interface SimpleLineSymbol : ISimpleLineSymbol
  {
  }

  // A device rectangle in pixels; right and bottom lie just outside it.
  public struct tagRECT
  {
    public int left;
    public int top;
    public int right;
    public int bottom;
  }

  public enum esriScreenCache
  {
    esriNoScreenCache = -1
  }

  public interface IDisplayTransformation
  {
    IEnvelope VisibleBounds { get; set; }
    tagRECT DeviceFrame { get; set; }
    double Resolution { get; set; }
    double FromPoints(double dist);
  }

  public interface IDisplay
  {
    IDisplayTransformation DisplayTransformation { get; set; }
    int hWnd { get; }
    void StartDrawing(int hDC, short cacheID);
    void FinishDrawing();
    void SetSymbol(ISymbol sym);
    void DrawPolyline(IGeometry polylineGeometry);
  }

  public interface IScreenDisplay : IDisplay
  {
    void UpdateWindow();
  }

  // Transparency is the opacity: 255 opaque, 0 clear.
  public class RgbColorClass : IRgbColor
  {
    public RgbColorClass()
    {
      Transparency = 255;
    }

    public int Red { get; set; }
    public int Green { get; set; }
    public int Blue { get; set; }
    public byte Transparency { get; set; }

    internal static Color ToColor(IColor color)
    {
      IRgbColor rgb = color as IRgbColor;
      return rgb == null ? Color.Black : Color.FromArgb(rgb.Transparency, rgb.Red & 255, rgb.Green & 255, rgb.Blue & 255);
    }
  }

  // Width is in points.
  public class SimpleLineSymbolClass : SimpleLineSymbol
  {
    public SimpleLineSymbolClass()
    {
      Width = 1;
      Color = new RgbColorClass();
    }

    public double Width { get; set; }
    public IColor Color { get; set; }
  }

  // Maps the visible map extent onto the device frame (pixels), keeping the map's aspect: the
  // visible bounds grow in one direction to fill the frame, centred on the requested extent.
  public class DisplayTransformationClass : IDisplayTransformation
  {
    private IEnvelope _bounds = new EnvelopeClass();

    public DisplayTransformationClass()
    {
      Resolution = 96;
    }

    public tagRECT DeviceFrame { get; set; }

    public double Resolution { get; set; }

    internal Rectangle Frame
    {
      get { return Rectangle.FromLTRB(DeviceFrame.left, DeviceFrame.top, DeviceFrame.right, DeviceFrame.bottom); }
    }

    public IEnvelope VisibleBounds
    {
      get
      {
        EnvelopeClass env = new EnvelopeClass();
        if (_bounds.IsEmpty || Frame.Width <= 0 || Frame.Height <= 0)
        {
          return env;
        }
        double scale = Math.Max(_bounds.Width / Frame.Width, _bounds.Height / Frame.Height);
        scale = scale > 0 ? scale : 1;
        double cx = (_bounds.XMin + _bounds.XMax) / 2, cy = (_bounds.YMin + _bounds.YMax) / 2;
        env.PutCoords(cx - scale * Frame.Width / 2, cy - scale * Frame.Height / 2, cx + scale * Frame.Width / 2, cy + scale * Frame.Height / 2);
        return env;
      }
      set
      {
        _bounds = value == null ? new EnvelopeClass() : (IEnvelope)((esriSystem.IClone)value).Clone();
      }
    }

    public double FromPoints(double dist)
    {
      IEnvelope visible = VisibleBounds;
      return visible.IsEmpty ? dist : dist * Resolution / 72.0 * visible.Width / Frame.Width;
    }

    public PointF FromMapPoint(double x, double y)
    {
      return ToDevice(VisibleBounds, Frame, x, y);
    }

    public IPoint ToMapPoint(int x, int y)
    {
      IEnvelope visible = VisibleBounds;
      IPoint p = new PointClass();
      p.PutCoords(visible.XMin + (x - Frame.X) * visible.Width / Frame.Width, visible.YMax - (y - Frame.Y) * visible.Height / Frame.Height);
      return p;
    }

    internal static PointF ToDevice(IEnvelope bounds, Rectangle frame, double x, double y)
    {
      return new PointF((float)(frame.X + (x - bounds.XMin) / bounds.Width * frame.Width), (float)(frame.Y + (bounds.YMax - y) / bounds.Height * frame.Height));
    }
  }

  // The device contexts the stand-in hands out: its own handles for the surfaces being drawn on
  // (an exported image), since a 64-bit pointer does not fit the API's int.
  internal static class DeviceContexts
  {
    private static readonly Dictionary<int, Graphics> _open = new Dictionary<int, Graphics>();
    private static int _last;

    internal static int Open(Graphics graphics)
    {
      _open[++_last] = graphics;
      return _last;
    }

    internal static Graphics Get(int hDC)
    {
      return _open[hDC];
    }

    internal static void Close(int hDC)
    {
      _open.Remove(hDC);
    }
  }

  // A display that draws on the device context given to StartDrawing (Graphics while drawing).
  public class SimpleDisplayClass : IDisplay
  {
    private ISymbol _symbol;

    public SimpleDisplayClass()
    {
      DisplayTransformation = new DisplayTransformationClass();
    }

    public IDisplayTransformation DisplayTransformation { get; set; }

    public Graphics Graphics { get; set; }

    public virtual int hWnd
    {
      get { return 0; }
    }

    /// <summary>
    /// In this stub hDC is only a key returned by DeviceContexts.Open, and an unknown key throws,
    /// whereas the host takes a Windows device context handle; cacheID is ignored too, so drawing
    /// never goes into one of the host's screen caches and always lands on that Graphics.
    /// </summary>
    public void StartDrawing(int hDC, short cacheID)
    {
      Graphics = DeviceContexts.Get(hDC);
    }

    public void FinishDrawing()
    {
      Graphics.Flush();
      Graphics = null;
    }

    public void SetSymbol(ISymbol sym)
    {
      _symbol = sym;
    }

    /// <summary>
    /// The points of every part are joined into one line here, so a multipart polyline gets a
    /// segment from the end of one part to the start of the next, whereas the host draws each path
    /// on its own; only the symbol's colour and width are applied.
    /// </summary>
    public void DrawPolyline(IGeometry polylineGeometry)
    {
      DisplayTransformationClass transform = DisplayTransformation as DisplayTransformationClass;
      IPointCollection points = polylineGeometry as IPointCollection;
      ILineSymbol line = _symbol as ILineSymbol;
      if (Graphics == null || transform == null || points == null || points.PointCount < 2)
      {
        return;
      }
      IEnvelope bounds = transform.VisibleBounds;
      PointF[] device = Enumerable.Range(0, points.PointCount).Select(i => points.get_Point(i))
        .Select(p => DisplayTransformationClass.ToDevice(bounds, transform.Frame, p.X, p.Y)).ToArray();
      using (Pen pen = new Pen(line == null ? Color.Black : RgbColorClass.ToColor(line.Color), line == null ? 1f : (float)(line.Width * transform.Resolution / 72.0)))
      {
        Graphics.DrawLines(pen, device);
      }
    }
  }

  // The host's map view display: Graphics is the surface the host is painting (set while it
  // raises its draw events), Control the window that UpdateWindow repaints.
  public class ScreenDisplayClass : SimpleDisplayClass, IScreenDisplay
  {
    public Control Control { get; set; }

    public override int hWnd
    {
      get { return Control == null ? 0 : Control.Handle.ToInt32(); }
    }

    public void UpdateWindow()
    {
      if (Control != null)
      {
        Control.Invalidate();
        Control.Update();
      }
    }
  }
}
