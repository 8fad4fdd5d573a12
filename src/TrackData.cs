/*
 * Holds recorded track points in an array indexed by ElapsedDistance / 10 (integer division),
 * which RaceProcess walks to synchronise. Unfilled slots keep IsSet false at the origin. Point is
 * XmlIgnored and serialized through the integer X, Y and Z properties instead, so stored
 * coordinates are rounded to whole numbers.
 */
using System;

namespace Codriver
{
	public class TrackData
	{
		public class TrackPoint
		{
			public bool IsSet = false;
			public int ElapsedDistance = 0;
		    [System.Xml.Serialization.XmlIgnore()]
			public Point Point = new Point(0.0, 0.0, 0.0);
			public int Heading = 0;

		    [System.Xml.Serialization.XmlElement("X")]
		    public int x
		    {
		        get { return System.Convert.ToInt32(Point.X); }
		        set { Point.X = value; }
		    }

		    [System.Xml.Serialization.XmlElement("Y")]
		    public int y
		    {
		        get { return System.Convert.ToInt32(Point.Y); }
		        set { Point.Y = value; }
		    }

		    [System.Xml.Serialization.XmlElement("Z")]
		    public int z
		    {
		        get { return System.Convert.ToInt32(Point.Z); }
		        set { Point.Z = value; }
		    }
		}

		public TrackPoint[] TrackPoints;

		public TrackData()
		{
			TrackPoints = new TrackPoint[5000];
			for (int i = 0; i < TrackPoints.Length; i++)
			{
				TrackPoints[i] = new TrackPoint
				{
					IsSet = false,
					ElapsedDistance = 0,
					Point = new Point(0.0, 0.0, 0.0)
				};
			}
		}

		public int Add(TrackPoint trackPoint)
		{
			// ElapsedDistance 1234 lands in slot 123, and a later point in the same slot replaces
			// the earlier one. Past the end, the array grows by one block of 5000 initialised
			// slots, and the method returns index + 1.
			int index = (trackPoint.ElapsedDistance / 10);
			if (index > TrackPoints.Length - 1)
			{
				int originalLength = TrackPoints.Length;
				Array.Resize(ref TrackPoints, originalLength + 5000);
				for (int i = originalLength; i < TrackPoints.Length; i++)
				{
					TrackPoints[i] = new TrackPoint
					{
						IsSet = false,
						ElapsedDistance = 0,
						Point = new Point(0.0, 0.0, 0.0)
					};
				}
			}

			TrackPoints[index] = trackPoint;

			return index + 1;
		}
	}
}
