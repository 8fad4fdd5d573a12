/*
 * Builds a notes file by hand for a straight track and serialises it to the tracks folder under
 * the name the race loads. The race is then driven with RaceProcess.Racing, 2 m further along x on
 * each call from 0, until Racing returns false. Between calls the test watches the last entry of
 * the static NotesQueue and records each new one with the car's elapsed distance at that moment.
 * Lap, NotesQueue and Program.AppSettings are static and are set before the race is made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Xunit;

namespace Codriver.Tests
{
    public class RunTests
    {
        /// <summary>
        /// A 1 km straight recorded every 10 m, with a left at 300, a right at 600 and the finish
        /// at 900: the run calls each corner before the car reaches it and ends at the finish.
        /// </summary>
        [Fact]
        public void RunCallsEachCornerAheadAndEndsAtTheFinish()
        {
            var directory = new DataDirectory();
            var settings = AppSettings.Load();
            // Program.AppSettings gets the same settings object that is passed to the race.
            Type.GetType("Codriver.Program, Codriver").GetField("AppSettings", BindingFlags.Public | BindingFlags.Static).SetValue(null, settings);
            var grammar = new Grammar();
            Assert.True(Grammar.Load(grammar, "en"));
            Grammar.CreateTerminology(grammar, "en", settings.NotesMode);

            var dataset = new NotesDataset { TrackData = new TrackData(), NotesData = new NotesData() };
            // 101 points, 10 m apart from 0 to 1000; x equals elapsed distance, so the car's x is
            // its distance along the track.
            Array.Resize(ref dataset.TrackData.TrackPoints, 101);
            for (int i = 0; i <= 100; i++)
            {
                dataset.TrackData.TrackPoints[i] = new TrackData.TrackPoint { IsSet = true, ElapsedDistance = i * 10, Point = new Point(i * 10, 0, 0) };
            }
            dataset.NotesData.NotesLines.Add(new NotesLine { NoteType = NoteType.Start });
            dataset.NotesData.NotesLines.Add(new NotesLine { NoteType = NoteType.Corner, EntryElapsedDistance = 300, ExitElapsedDistance = 350, Direction = Direction.Left, Severity = Severity.Kay, CornerLength = CornerLength.Normal, BrakingRefDistance = 300 });
            dataset.NotesData.NotesLines.Add(new NotesLine { NoteType = NoteType.Corner, EntryElapsedDistance = 600, ExitElapsedDistance = 650, Direction = Direction.Right, Severity = Severity.Fast, CornerLength = CornerLength.Normal, BrakingRefDistance = 600 });
            dataset.NotesData.NotesLines.Add(new NotesLine { NoteType = NoteType.Finish, EntryElapsedDistance = 900, ExitElapsedDistance = 900 });
            // The name joins the track and the layout, the same two strings given to RaceProcess
            // below.
            var fileName = directory.GetTracks() + "runtest" + "stage" + ".xml";
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                new XmlSerializer(typeof(NotesDataset)).Serialize(stream, dataset);
            }

            var voice = new Voice(settings);
            try
            {
                Lap.CurrentLap = 0;
                Lap.FinalLap = 1;
                // Clearing the queue means any last entry seen in the loop comes from this race.
                RaceProcess.NotesQueue.Clear();
                var race = new RaceProcess(settings, grammar, "en", settings.NotesMode, voice, "runtest", 0, "stage");
                bool isFromStartLine;
                Assert.True(race.InitRace(new Point(0, 0, 0), 0, out isFromStartLine));
                Assert.True(isFromStartLine);

                // Each corner call with the car's distance when it was queued
                var calls = new List<Tuple<double, NotesCalled>>();
                double x = 0;
                while (race.Racing(new Point(x, 0, 0), 80, 0, 0, false))
                {
                    var last = RaceProcess.NotesQueue.LastOrDefault();
                    // A new call is a different NotesCalled object at the end of the queue; the
                    // same object seen again is skipped.
                    if (last != null && (calls.Count == 0 || calls[calls.Count - 1].Item2 != last))
                    {
                        calls.Add(Tuple.Create(RaceProcess.ElapsedDistance, last));
                    }
                    x += 2;
                    // Caps the loop at 500 steps, so a missed finish fails instead of looping
                    // forever.
                    Assert.True(x < 1000, "the run went past the finish");
                }

                // Racing must return false between x 900 and 904, within two steps of the finish
                // at 900.
                Assert.InRange(x, 900, 904);
                // The elapsed distance is 900, the finish, even if the car has moved past it.
                Assert.Equal(900, RaceProcess.ElapsedDistance);
                Assert.InRange(race.FinishTime, DateTime.UtcNow.AddSeconds(-10), DateTime.UtcNow);
                foreach (var corner in dataset.NotesData.NotesLines.Where(n => n.NoteType == NoteType.Corner))
                {
                    var word = Grammar.DirectionDictionary[corner.Direction];
                    // Each corner needs a call for its entry distance, queued while the car was
                    // still short of the entry, whose notes contain the direction's word.
                    Assert.Contains(calls, c => c.Item2.ElapsedDistance == corner.EntryElapsedDistance && c.Item1 < corner.EntryElapsedDistance && c.Item2.Notes.Any(n => n.Contains(word)));
                }
            }
            finally
            {
                voice.SendMessage("close");
                File.Delete(fileName);
            }
        }
    }
}
