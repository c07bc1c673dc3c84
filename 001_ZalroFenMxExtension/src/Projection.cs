/*
 * Converts planar coordinates between two projected coordinate systems by unprojecting with one
 * and reprojecting with the other. Project goes from From to To, and Inverse goes from To back to
 * From. Every other overload (WKSPointZ, x/y pair, IPoint, IEnvelope, BoundingBox, Vector3) ends
 * in the WKSPoint method of its direction. Either system may be null, and its step is then
 * skipped: a null From reads input as already unprojected, and a null To leaves output
 * unprojected. Only X and Y are transformed; Z values are copied through or left untouched.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ZalroFen.MxExtension
{
    public class Projection
    {
        /// <summary>
        /// Source system for Project and target for Inverse. Both fields can be reassigned through
        /// the properties, which changes every later call.
        /// </summary>
        IProjectedCoordinateSystem _From;
        IProjectedCoordinateSystem _To;

        public Projection(IProjectedCoordinateSystem from, IProjectedCoordinateSystem to)
        {
            _From = from;
            _To = to;
        }

        public IProjectedCoordinateSystem From { get { return _From; } set { _From = value; } }
        public IProjectedCoordinateSystem To { get { return _To; } set { _To = value; } }

        /// <summary>
        /// Works in place on a single point, which is why the count argument is 1. With From null
        /// and To set, only Forward runs on the input as given.
        /// </summary>
        public void Project(ref WKSPoint pt)
        {
            // First project the point inverse over From CRS
            if (_From != null)
            {
                _From.Inverse(1, ref pt); // calculate spherical coordinates in radians
            }

            // And then forward over Destination CRS
            if (_To != null)
            {
                _To.Forward(1, ref pt);
            }
        }

        /// <summary>
        /// Z is never read or written, so it keeps its input value.
        /// </summary>
        public void Project(ref WKSPointZ pt)
        {
            WKSPoint pt2;
            pt2.X = pt.X;
            pt2.Y = pt.Y;
            Project(ref pt2);
            pt.X = pt2.X;
            pt.Y = pt2.Y;
        }

        public void Project(ref double x, ref double y)
        {
            WKSPoint pt;
            pt.X = x;
            pt.Y = y;

            Project(ref pt);

            x = pt.X;
            y = pt.Y;
        }

        /// <summary>
        /// The input point is not changed. The result is a new PointClass carrying only the
        /// transformed X and Y, with no Z or spatial reference set on it.
        /// </summary>
        public IPoint Project(IPoint pt)
        {
            WKSPoint wksPt;
            wksPt.X = pt.X;
            wksPt.Y = pt.Y;

            this.Project(ref wksPt);

            IPoint result = new PointClass();
            result.X = wksPt.X;
            result.Y = wksPt.Y;
            return result;
        }

        /// <summary>Project an envelope into another spatial reference</summary>
        public IEnvelope Project(IEnvelope env)
        {
            // Only the lower-left and upper-right corners are transformed, each through the IPoint
            // overload. The other two corners and the edges are not sampled, so the new envelope
            // spans just the two moved corners.
            IEnvelope newEnv = new EnvelopeClass();
            newEnv.LowerLeft = this.Project(env.LowerLeft);
            newEnv.UpperRight = this.Project(env.UpperRight);
            return newEnv;
        }

        public BoundingBox Project(BoundingBox box)
        {
            // Min and Max are projected as two separate points and the z bounds pass through.
            // Example: Min(0,0,5) and Max(10,10,9) keep 5 and 9 as z.
            double xmin = box.Min.x;
            double ymin = box.Min.y;
            double xmax = box.Max.x;
            double ymax = box.Max.y;
            Project(ref xmin, ref ymin);
            Project(ref xmax, ref ymax);
            return new BoundingBox(xmin, ymin, box.Min.z, xmax, ymax, box.Max.z);
        }

        public void Project(Vector3 v)
        {
            Project(ref v.x, ref v.y);
        }


        /// <summary>Project an envelope from another spatial reference into this spatial reference</summary>
        public IEnvelope Inverse(IEnvelope env)
        {
            // Same corner-only approach as Project(IEnvelope), run in the To-to-From direction.
            IEnvelope newEnv = new EnvelopeClass();
            newEnv.LowerLeft = this.Inverse(env.LowerLeft);
            newEnv.UpperRight = this.Inverse(env.UpperRight);
            return newEnv;
        }

        /// <summary>
        /// Mirrors Project(ref WKSPoint) with the roles swapped: To.Inverse runs first, then
        /// From.Forward. With both systems set, Project followed by Inverse returns the starting X
        /// and Y, within the accuracy of the transforms.
        /// </summary>
        public void Inverse(ref WKSPoint pt)
        {
            // First project the point inverse over To CRS
            if (_To != null)
            {
                _To.Inverse(1, ref pt); // calculate spherical coordinates in radians
            }

            if (_From != null)
            {
                // And then forward over From CRS
                _From.Forward(1, ref pt);
            }
        }

        public void Inverse(ref double x, ref double y)
        {
            WKSPoint pt;
            pt.X = x;
            pt.Y = y;

            Inverse(ref pt);

            x = pt.X;
            y = pt.Y;
        }

        public void Inverse(ref WKSPointZ pt)
        {
            WKSPoint pt2;
            pt2.X = pt.X;
            pt2.Y = pt.Y;
            Inverse(ref pt2);
            pt.X = pt2.X;
            pt.Y = pt2.Y;
        }

        public IPoint Inverse(IPoint pt)
        {
            WKSPoint wksPt;
            wksPt.X = pt.X;
            wksPt.Y = pt.Y;

            this.Inverse(ref wksPt);

            IPoint result = new PointClass();
            result.X = wksPt.X;
            result.Y = wksPt.Y;
            return result;
        }

        public BoundingBox Inverse(BoundingBox box)
        {
            // The z bounds are kept and only the x/y corners go through Inverse, as in
            // Project(BoundingBox).
            double xmin = box.Min.x;
            double ymin = box.Min.y;
            double xmax = box.Max.x;
            double ymax = box.Max.y;
            Inverse(ref xmin, ref ymin);
            Inverse(ref xmax, ref ymax);
            return new BoundingBox(xmin, ymin, box.Min.z, xmax, ymax, box.Max.z);
        }

        public void Inverse(Vector3 v)
        {
            Inverse(ref v.x, ref v.y);
        }
    }
}
