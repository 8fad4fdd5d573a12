/*
 * Serializable array of track points plus an integer Index.
 */
using System;
using System.Xml.Serialization;

namespace Codriver {
    public class FastLinePoint {
        public Point Point;
    }
    public class FastLine {
        public FastLinePoint[] FastLinePoints;
        public int Index;
    }
} 
