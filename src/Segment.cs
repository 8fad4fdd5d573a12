namespace Codriver
{
    using System;

    /// <summary>
    /// Segment.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Point 1.
        /// </summary>
        public Point P1;

        /// <summary>
        /// Point 2.
        /// </summary>
        public Point P2;

        /// <summary>
        /// Direction vector from P1 to P2.
        /// </summary>
        public Point P;

        /// <summary>
        /// Is segment disabled.
        /// </summary>
        public bool IsDisabled;

        /// <summary>
        /// Length.
        /// </summary>
        public double Length;

        /// <summary>
        /// Horizontal length (x, z).
        /// </summary>
        public double HorizontalLength;

        /// <summary>
        /// Elapsed distance.
        /// </summary>
        public double ElapsedDistance;

        /// <summary>
        /// Initializes a new instance of the <see cref="Segment"/> class.
        /// </summary>
        /// <param name="p1">Point 1.</param>
        /// <param name="p2">Point 2.</param>
        /// <param name="elapsedDistance">Elapsed distance.</param>
        public Segment(Point p1, Point p2, double elapsedDistance)
        {
            // A new segment is always enabled. Only an object initializer can disable it.
            IsDisabled = false;
            ElapsedDistance = elapsedDistance;
            P1 = new Point(p1);
            P2 = new Point(p2);
            // P is the direction vector from p1 to p2, not a point on the track.
            P = new Point(p2.X-p1.X, p2.Y-p1.Y, p2.Z-p1.Z);
            Length = Math.Sqrt(P.X * P.X + P.Y * P.Y + P.Z * P.Z);
            // The horizontal length ignores Y, matching ScalarProductHorizontal, so the angle in
            // CompCurvature lies in the X/Z plane.
            HorizontalLength = Math.Sqrt(P.X*P.X+ P.Z*P.Z);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Segment"/> class.
        /// </summary>
        /// <param name="segment">Segment.</param>
        public Segment(Segment segment)
        {
            // The copy is always enabled whatever the source's state. P is copied rather than
            // rebuilt from P1 and P2.
            IsDisabled = false;
            P1 = new Point(segment.P1);
            P2 = new Point(segment.P2);
            P = new Point(segment.P);
            Length = segment.Length;
            HorizontalLength = segment.HorizontalLength;
            ElapsedDistance = segment.ElapsedDistance;
        }

        /// <summary>
        /// Scalar product.
        /// </summary>
        /// <param name="v1">Vector 1.</param>
        /// <param name="v2">Vector 2.</param>
        /// <returns>Result.</returns>
        public static double ScalarProduct(Segment v1, Segment v2)
        {
            return(v1.P.X*v2.P.X+v1.P.Y*v2.P.Y+v1.P.Z*v2.P.Z);
        }

        /// <summary>
        /// Scalar product horizontal.
        /// </summary>
        /// <param name="v1">Vector 1.</param>
        /// <param name="v2">Vector 2.</param>
        /// <returns>Result.</returns>
        public static double ScalarProductHorizontal(Segment v1, Segment v2)
        {
            // Y is left out so that only the plan-view angle between segments is measured.
            return (v1.P.X * v2.P.X + v1.P.Z * v2.P.Z);
        }
    }
}
