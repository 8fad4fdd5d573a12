/*
 * Computes the straight-line Euclidean distance between two three-dimensional points from their X,
 * Y and Z differences.
 */
using System;

namespace Codriver
{
    public static class Utility
    {
        public static double CompDistance(Point p1, Point p2)
        {
            double distance = Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) +
                               (p1.Y - p2.Y) * (p1.Y - p2.Y) +
                               (p1.Z - p2.Z) * (p1.Z - p2.Z));
            return distance;
        }
    }
}
