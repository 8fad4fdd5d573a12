/*
 * Mutable 3D point with constructors for the origin, a copy of another point, and explicit
 * coordinates.
 */
namespace Codriver
{
  public class Point
  {
    public double X;
    public double Y;
    public double Z;

    public Point()
    {
      X = 0;
      Y = 0;
      Z = 0;
    }

    /// <summary>
    /// Copies the values, so later changes to p do not affect this point. A null p throws.
    /// </summary>
    public Point(Point p)
    {
      X = p.X;
      Y = p.Y;
      Z = p.Z;
    }

    public Point(double x, double y, double z)
    {
      X = x;
      Y = y;
      Z = z;
    }
  }
}
