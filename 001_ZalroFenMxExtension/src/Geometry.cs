using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Contains some geometry utility functions, most are for collision & intersection tests.
    /// </summary>
    public static class GeomUtil
    {
        /// <summary>
        /// The literal is float, so the double value is close to 1e-5 but not exactly that.
        /// </summary>
        public const double DefaultEpsilon = 0.00001f; // small value used to compare two floats for equality
        /// <summary>
        /// Calculates the intersection of two lines and gives back the intrinsic (0-1) parameter of the intersection
        /// 
        /// Computes intersection of two line segments.
        /// Returns -1.0 if the segments do not intersect.
        /// If an intersection point is found, 'result' will contain the result of 
        /// from1 + (to1 - from1)*t
        /// where t is the return value.
        /// 
        /// This function only handles 2d lines.
        /// 
        /// If result is null, it is not set in order to avoid unnecessary object creation and 
        /// memory allocation/garbage collection.
        /// </summary>
        /// <param name="from1">Endpoint of first segment.</param>
        /// <param name="to1">Other endpoint of first segment.</param>
        /// <param name="from2">Endpoint of second segment.</param>
        /// <param name="to2">Other endpoint of second segment.</param>
        /// <param name="result">Intersection point (set only if return value >= 0)</param>
        /// <returns>Return -1.0 if there are no intersections, intrinsic (0-1) parameter of the intersection point</returns>
        public static double SegSegIntersection2D(Vector3 from1, Vector3 to1, Vector3 from2, Vector3 to2, Vector3 result)
        {
            double denom;
            double ua, ub;
            double t = -1.0;

            Vector3 p1 = from1;
            Vector3 p2 = to1;
            Vector3 p3 = from2;
            Vector3 p4 = to2;

            // figure out denominators (only 2 coords, x and y)
            denom = (p4.y - p3.y) * (p2.x - p1.x) - (p4.x - p3.x) * (p2.y - p1.y);

            // test if parallel:
            if (denom != 0.0)
            {
                // calculate the parameters:
                // the 'common denom' will be zero for paralell lines
                ua = ((p4.x - p3.x) * (p1.y - p3.y) - (p4.y - p3.y) * (p1.x - p3.x)) / denom;
                ub = ((p2.x - p1.x) * (p1.y - p3.y) - (p2.y - p1.y) * (p1.x - p3.x)) / denom;

                // determine collision point:
                // test for segment/segment intersection:
                if (ua >= 0.0 && ua <= 1.0 && ub >= 0.0 && ub <= 1.0)
                {
                    // get the point of intersection:
                    // [pu = p1 + ua(p2-p1), pv = p3+ub(p4-p3) ]
                    t = ua;
                    if (result != null)
                        result.Set(from1.Add((to1.Subtract(from1)).Multiply(ua)));
                }
            }
            return t;
        }

        /// <summary>
        /// Returns true if the given segments intersect, false otherwise, no information about the intersection point is returned.
        /// </summary>
        /// <param name="from1"></param>
        /// <param name="to1"></param>
        /// <param name="from2"></param>
        /// <param name="to2"></param>
        /// <returns></returns>
        public static bool SegmentsIntersect2D(Vector3 from1, Vector3 to1, Vector3 from2, Vector3 to2)
        {
            double t = SegSegIntersection2D(from1, to1, from2, to2, null);
            // Strict bounds leave out hits at the first segment's endpoints, so shared vertices
            // between adjacent edges do not count as crossings.
            return (t > 0 && t < 1.0);
        }

        /// <summary>
        /// Returns the intersection of two rays, if the intersection occurs on the backside of the rays,
        /// no intersection is returned.
        /// Form is similar to line-line intersection.
        /// </summary>
        /// <param name="from1"></param>
        /// <param name="d1"></param>
        /// <param name="from2"></param>
        /// <param name="d2"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static double RayRayIntersection2D(Vector3 from1, Vector3 d1, Vector3 from2, Vector3 d2, Vector3 result)
        {
            double denom;
            double ua, ub;
            double t = -1.0;

            Vector3 p1 = from1;
            Vector3 p2 = from1.Add(d1);
            Vector3 p3 = from2;
            Vector3 p4 = from2.Add(d2);

            // figure out denominators (only 2 coords, x and y)
            denom = (p4.y - p3.y) * (p2.x - p1.x) - (p4.x - p3.x) * (p2.y - p1.y);

            // test if parallel:
            if (denom != 0.0)
            {
                // calculate the parameters:
                // the 'common denom' will be zero for paralell lines
                ua = ((p4.x - p3.x) * (p1.y - p3.y) - (p4.y - p3.y) * (p1.x - p3.x)) / denom;
                ub = ((p2.x - p1.x) * (p1.y - p3.y) - (p2.y - p1.y) * (p1.x - p3.x)) / denom;

                // determine collision point:
                // test for ray/ray intersection:
                if (ua >= 0.0 && ub >= 0.0)
                {
                    t = ua;
                    if (result != null)
                        result.Set(from1.Add(d1.Multiply(ua)));
                }
            }
            return t;
        }

        /// <summary>
        /// Returns the intersection of a line segment and a point.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="pt"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static double SegPointIntersection2D(Vector3 from, Vector3 to, Vector3 pt, Vector3 result)
        {
            double t = -1;
            // if the point is within the bounding box of the segment, perform calculations to see if it lies on the line
            if (pt.x >= Math.Min(from.x, to.x) && pt.x <= Math.Max(from.x, to.x) &&
               pt.y >= Math.Min(from.y, to.y) && pt.y <= Math.Max(from.y, to.y))
            {
                double m;
                double dx, ypt;

                // if it equals either vertical line then we can make our checks easy, and then calculate our t
                if (FloatsEqual(from.x, to.x)) // vertical
                {
                    if (FloatsEqual(from.x, pt.x))
                    {
                        t = (pt.y - from.y) / (to.y - from.y);
                    }
                }
                else if (FloatsEqual(from.y, to.y)) // horizontal
                {
                    if (FloatsEqual(from.y, pt.y))
                    {
                        t = (pt.x - from.x) / (to.x - from.x);
                    }
                }
                else // neither matches simple cases so perform full checks and calculate t
                {
                    // Holds the x difference, despite the name, and is non-zero here because
                    // vertical segments were handled above.
                    double dy = to.x - from.x;
                    m = (to.y - from.y) / dy;

                    dx = pt.x - from.x;
                    ypt = from.y + dx * m;

                    if (FloatsEqual(ypt, pt.y))
                    {
                        t = dx / dy;
                        if (t > 1)
                        {
                            t = -1;
                        }
                    }
                }


                if (t >= 0.0 && result != null)
                    result.Set(to.Subtract(from).Multiply(t).Add(from));
            }
            return t;
        }

        /// <summary>
        /// Returns whether to the left, right, or directly on the polyline segment the given point is.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static LineSide SegmentSide(Vector3 from, Vector3 to, Vector3 pt)
        {
            // this is simply a 3 dimensional cross product, but we only really need to look at the z component
            double d = (to.Subtract(from)).CrossProductZ(pt.Subtract(from));
            // Positive means counter-clockwise from from→to, so in a y-up system it is Left. An
            // exact zero gives Neither, with no tolerance.
            if (d < 0.0)
            {
                return LineSide.Right;
            }
            else if (d > 0.0)
            {
                return LineSide.Left;
            }
            else
            {
                return LineSide.Neither;
            }
        }

        /// <summary>
        /// Returns the closest point on the segment AB to the given pt
        /// </summary>
        /// <param name="segmentA"></param>
        /// <param name="segmentB"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static Vector3 GetClosestPoint(Vector3 segmentA, Vector3 segmentB, Vector3 pt)
        {
            Vector3 segmentAB = segmentB.Subtract(segmentA);
            Vector3 segmentAC = pt.Subtract(segmentA);

            double Dist = segmentAB.Length;
            // L is used as the fraction along AB, so it is assumed to be the projection divided by
            // AB's length. The 0 and 1 limits clamp it to the endpoints.
            double L = segmentAC.GetProjectionMagnitude(segmentAB);

            if (L <= 0)
                return segmentA.Clone();

            if (L >= 1)
                return segmentB.Clone();

            return segmentA.Add(segmentAB.Multiply(L));

        }
        /// <summary>
        /// Returns true if a equals b within the given epsilon tolerance.
        /// Based on stack overflow http://stackoverflow.com/questions/253874/always-test-floats-for-equality-with-an-epsilon
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool FloatsEqual(double a, double b, double epsilon)
        {
            return Math.Abs(a - b) < epsilon;
        }

        /// <summary>
        /// Returns true if a equals b using the default tolerance.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool FloatsEqual(double a, double b)
        {
            return Math.Abs(a - b) < DefaultEpsilon;
        }

        public static bool Contains(IEnvelope env, double x, double y)
        {
            return x <= env.XMax && x >= env.XMin && y <= env.YMax && y >= env.YMin;
        }
        public static bool Contains(IEnvelope env, ITinNode node)
        {
            return Contains(env, node.X, node.Y);
        }

        /// <summary>
        /// Interpolates between the given values using the fraction
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="fraction"></param>
        /// <returns></returns>
        public static double Interpolate(double from, double to, double fraction)
        {
            return from + ((to - from) * fraction);
        }

        /// <summary>
        /// Uses 3 points and the plane equation to interpolate the Z value at the given (x, y) position.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double InterpolatePlane(Vector3 p1, Vector3 p2, Vector3 p3, double x, double y)
        {
            Vector3 n = (p1.Subtract(p2)).CrossProduct(p2.Subtract(p3)).Normalize();
            double a = n.x, b = n.y, c = n.z;

            double d, z;
            // c of 0 means a vertical plane, or three collinear points, where Z cannot be solved;
            // p1's z is returned instead.
            if (c == 0)
            {
                return p1.z;
            }
            else
            {
                d = -a * p1.x - b * p1.y - c * p1.z;
                z = (-d - a * x - b * y) / c;
            }
            return z;
        }
        /// <summary>
        /// Used throughout geometry calculations to compare floats, etc.
        /// </summary>
        public static double Epsilon = 0.00001f; // small value used to compare two floats for equality
    }
    public class ImageTooLargeException : Exception
    {
        public ImageTooLargeException()
        {
        }
    }
}
