/*
 * Draws a view cone, two lines from a viewpoint spread to either side of a direction, on top of
 * ArcMap's active view after each redraw. SetViewCone stores the apex, a unit direction and the
 * field-of-view angle; the AfterDraw handler builds the shape in map units from a radius in
 * display points, so the cone keeps its screen size at any scale. Drawing needs both Enabled and
 * Visible and sets DrawnSinceRefresh. Changing LineColor or LineWidth rebuilds the symbol.
 */
using System;
using System.Drawing;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Shape shows visible angle on a view in ArcMap
    /// </summary>
    class ViewCone
    {
        #region Constants
        private const double DegreesToRadians = Math.PI / 180.0;
        #endregion

        #region Fields
        private IActiveView _view;
        private ISymbol _lineSymbol;
        private Color _lineColor;
        private double _lineWidth;
        private bool _visible;
        private bool _drawn;
        private bool _enabled;
        private double _x;
        private double _y;
        private double _dx;
        private double _dy;
        private double _fovAngle;
        /// <summary>
        /// Length of each side in display points, converted on every draw with the current display
        /// transformation.
        /// </summary>
        private double _radius;
        #endregion

        /// <summary>
        /// Draws on the document's active view after each redraw; the radius is in display points.
        /// No drawing is awaited at first, so the first cone repaints the view at once.
        /// </summary>
        public ViewCone(ESRI.ArcGIS.ArcMapUI.IMxDocument doc)
        {
            _view = doc.ActiveView;
            _drawn = true;
            _radius = 40;
            _lineWidth = 2;
            // Set through the property, after the width, so CreateSymbol builds the symbol before
            // any draw uses it.
            LineColor = Color.Red;
            ((IActiveViewEvents_Event)_view).AfterDraw += View_AfterDraw;
        }

        #region Public properties

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public bool DrawnSinceRefresh
        {
            get { return _drawn; }
            set { _drawn = value; }
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set
            {
                _lineColor = value;
                CreateSymbol();
            }
        }

        public double LineWidth
        {
            get { return _lineWidth; }
            set
            {
                _lineWidth = value;
                CreateSymbol();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Reports whether apex, direction or requested angle differ from stored values. The
        /// direction is normalized, (3, 4) giving (0.6, 0.8), unless its length is 0.001 or less,
        /// when it is kept as given; a zero direction collapses the cone onto its apex. An angle
        /// outside 0 to under 160 is not stored but still counts toward the result.
        /// </summary>
        public bool SetViewCone(double x, double y, double dx, double dy, double fovAngle)
        {
            double length;
            bool changed;

            length = Math.Sqrt((dx * dx) + (dy * dy));
            if (length > 0.001)
            {
                dx /= length;
                dy /= length;
            }

            changed = x != _x || y != _y || dx != _dx || dy != _dy || fovAngle != _fovAngle;
            _x = x;
            _y = y;
            _dx = dx;
            _dy = dy;
            if (fovAngle >= 0 && fovAngle < 160)
                _fovAngle = fovAngle;
            return changed;
        }
        #endregion

        #region Private Methods

        private void CreateSymbol()
        {
            ESRI.ArcGIS.Display.SimpleLineSymbol symbol = new ESRI.ArcGIS.Display.SimpleLineSymbolClass();
            symbol = new ESRI.ArcGIS.Display.SimpleLineSymbolClass();
            symbol.Width = this._lineWidth;
            // Only R, G and B are passed, so LineColor's alpha has no effect.
            symbol.Color = ArcUtil.MakeColor(this._lineColor.R, this._lineColor.G, this._lineColor.B);
            _lineSymbol = (ISymbol)symbol;
        }

        /// <summary>
        /// Builds an open three-point polyline: one end, the apex, the other end, each end r from
        /// the apex at half the angle either side of the direction. For apex (0, 0), direction (1,
        /// 0), angle 90 and r 10: ax = ay ≈ 7.07, the centre is (7.07, 0), the offset (0, 7.07),
        /// giving ends (7.07, 7.07) and (7.07, -7.07).
        /// </summary>
        private IGeometry CreateViewConeShape(ESRI.ArcGIS.Display.IDisplayTransformation transform)
        {
            IPointCollection pcol;
            IPoint p;
            double r;
            double dxstart, dystart;
            double cx, cy;
            double ax, ay;
            r = transform.FromPoints(_radius);

            pcol = (IPointCollection)new Polyline();
            ax = r * Math.Sin(_fovAngle / 2.0 * DegreesToRadians);
            ay = r * Math.Cos(_fovAngle / 2.0 * DegreesToRadians);
            dxstart = -_dy * ax;
            dystart = _dx * ax;
            cx = _x + ay * _dx;
            cy = _y + ay * _dy;
            p = new PointClass();
            p.PutCoords(cx + dxstart, cy + dystart);
            pcol.AddPoints(1, ref p);

            p = new PointClass();
            p.PutCoords(_x, _y);
            pcol.AddPoints(1, ref p);

            p = new PointClass();
            p.PutCoords(cx - dxstart, cy - dystart);
            pcol.AddPoints(1, ref p);
            
            return (IGeometry)pcol;
        }
        #endregion

        #region IScenarioMapDraw Members

        private void View_AfterDraw(ESRI.ArcGIS.Display.IDisplay Display, esriViewDrawPhase phase)
        {
            IGeometry geom;
            // Only the foreground phase draws, so the cone lies over map content and is drawn once
            // per redraw.
            if (_enabled && _visible && (phase == esriViewDrawPhase.esriViewForeground))
            {
                geom = CreateViewConeShape(Display.DisplayTransformation);
                Display.SetSymbol(_lineSymbol);
                Display.DrawPolyline(geom);
                _drawn = true;
            }
        }
        #endregion
    }
}
