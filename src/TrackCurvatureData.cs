/*
 * Collects track segments, each with an entry distance, curvature, entry point and heading, in an
 * array that grows as segments are added.
 */
using System;


namespace Codriver
    {
    public class TrackSegment
        {
        public double EntryElapsedDistance;
        public double Curvature;
        public Point EntryPoint;
        public int Heading;

        public TrackSegment()
            {
            EntryElapsedDistance = 0;
            Curvature = 0;
            EntryPoint = new Point(0, 0,0);
            }
        }

    public class TrackCurvatureData
        {
        public TrackSegment[] TrackSegments;
        public int Index;

        public TrackCurvatureData()
            {
            TrackSegments = new TrackSegment[1000];
            Index = -1;
            }

        public void Add(TrackSegment trackSegment)
            {
            // Index is the last filled slot and starts at -1, so the count is Index + 1. Adding
            // the 1001st segment grows Length from 1000 to 2000.
            Index++;
            if (Index == TrackSegments.Length)
                {
                Array.Resize(ref TrackSegments, TrackSegments.Length + 1000);
                }
            TrackSegments[Index] = trackSegment;
            }
        }
    }
