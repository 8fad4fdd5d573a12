using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using AcConnectLib;
using Xunit;

namespace Codriver.Tests
{
    /// <summary>
    /// The recce job and the profile network.
    /// </summary>
    public class RecceTests
    {
        /// <summary>
        /// A made route: 200 m straights between corners of (turn in degrees, positive to the right;
        /// radius in metres), as the car's points every 25 cm (about 80 km/h at 10 ms) with the
        /// heading in whole degrees: 0 along -z, rising to the right (towards +x).
        /// </summary>
        private static List<KeyValuePair<Point, int>> Route(double[][] corners)
        {
            var points = new List<KeyValuePair<Point, int>>();
            double x = 0, z = 0, heading = 0;
            Action<double, double> move = (length, turn) =>
            {
                for (var s = 0.0; s < length; s += 0.25)
                {
                    heading += turn * 0.25;
                    x += Math.Sin(heading) * 0.25;
                    z -= Math.Cos(heading) * 0.25;
                    var degrees = Convert.ToInt32(Math.Atan2(Math.Sin(heading), Math.Cos(heading)) * 180 / Math.PI);
                    points.Add(new KeyValuePair<Point, int>(new Point(x, 0, z), degrees));
                }
            };
            move(200, 0);
            foreach (var corner in corners)
            {
                var angle = corner[0] * Math.PI / 180;
                move(Math.Abs(angle) * corner[1], Math.Sign(angle) / corner[1]);
                move(200, 0);
            }

            return points;
        }

        /// <summary>
        /// Rec, the drive and Stop as Program's loop joins them: DoInitialize at the car's place,
        /// DoRecce at each new point, DoFinish where the car stopped.
        /// </summary>
        private static NotesDataset DoRecce(string track, List<KeyValuePair<Point, int>> route, bool optimization)
        {
            var appSettings = AppSettings.Load();
            appSettings.Optimization = optimization;
            Type.GetType("Codriver.Program, Codriver").GetField("AppSettings").SetValue(null, appSettings);
            var voiceFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(voiceFolder);
            var voice = new Voice(voiceFolder, appSettings);
            try
            {
                var recce = new Recce(track, voice, appSettings, "");
                Assert.True(recce.DoInitialize(new Point(0, 0, 0), 0, false, false));
                foreach (var point in route)
                {
                    recce.DoRecce(point.Key, point.Value, false);
                }

                recce.DoFinish(route.Last().Key, route.Last().Value);
            }
            finally
            {
                voice.SendMessage("close");
                Directory.Delete(voiceFolder);
            }

            var fileName = new DataDirectory().GetTracks() + track + ".xml";
            using (var stream = File.OpenRead(fileName))
            {
                return (NotesDataset)new XmlSerializer(typeof(NotesDataset)).Deserialize(stream);
            }
        }

        [Fact]
        public void RecceWritesACornerLineForEachCorner()
        {
            // Right 90° R 15, left 90° R 60, right 90° R 30, left 120° R 120.
            var route = Route(new[] { new[] { 90.0, 15 }, new[] { -90.0, 60 }, new[] { 90.0, 30 }, new[] { -120.0, 120 } });

            var lines = DoRecce("recce_" + Guid.NewGuid().ToString("N"), route, false).NotesData.NotesLines;

            Assert.Equal(NoteType.Start, lines.First().NoteType);
            Assert.Equal(NoteType.Finish, lines.Last().NoteType);
            var corners = lines.Where(l => l.NoteType == NoteType.Corner).ToList();
            Assert.Equal(new[] { Direction.Right, Direction.Left, Direction.Right, Direction.Left }, corners.Select(c => c.Direction).ToArray());
            // Tighter is lower: R 15 < R 30 < R 60 < R 120.
            Assert.True(corners[0].Severity < corners[2].Severity, corners[0].Severity + " " + corners[2].Severity);
            Assert.True(corners[2].Severity < corners[1].Severity, corners[2].Severity + " " + corners[1].Severity);
            Assert.True(corners[1].Severity < corners[3].Severity, corners[1].Severity + " " + corners[3].Severity);
        }

        /// <summary>
        /// A gentle right whose heading goes through 180 to -180 is a turn of about 60°, not
        /// 180°: its angle keeps the cosine at the 0.5 bound instead of 0.
        /// </summary>
        [Fact]
        public void ACornerThroughTheHeadingBoundaryKeepsItsAngle()
        {
            var route = Route(new[] { new[] { 150.0, 100 }, new[] { 60.0, 200 }, new[] { -90.0, 60 } });

            var corners = DoRecce("recce_" + Guid.NewGuid().ToString("N"), route, false).NotesData.NotesLines.Where(l => l.NoteType == NoteType.Corner).ToList();

            Assert.Equal(new[] { Direction.Right, Direction.Right, Direction.Left }, corners.Select(c => c.Direction).ToArray());
            Assert.Equal(0.5, corners[1].CosAlpha);
        }

        [Fact]
        public void OptimizationReadsTheFastLaneOfTheRoute()
        {
            var corners = new[] { new[] { 90.0, 15 }, new[] { -90.0, 60 }, new[] { 90.0, 30 }, new[] { -120.0, 120 } };
            var texts = new List<string>();

            var lines = Optimize(Route(corners), Route(corners), texts);

            Assert.Contains(texts, t => t.Contains("Optimization in progress"));
            Assert.DoesNotContain(texts, t => t.Contains("No optimization"));
            var notes = lines.Where(l => l.NoteType == NoteType.Corner).ToList();
            Assert.Equal(new[] { Direction.Right, Direction.Left, Direction.Right, Direction.Left }, notes.Select(c => c.Direction).ToArray());
            Assert.True(notes[0].Severity < notes[2].Severity, notes[0].Severity + " " + notes[2].Severity);
            Assert.True(notes[2].Severity < notes[1].Severity, notes[2].Severity + " " + notes[1].Severity);
            Assert.True(notes[1].Severity < notes[3].Severity, notes[1].Severity + " " + notes[3].Severity);

            // The fast line runs straight where the last corner is: that corner finds no match
            // of its own and keeps the severity of the recce, not one read from another stretch.
            var straight = new[] { corners[0], corners[1], corners[2], new[] { 0.0, 120 } };
            notes = Optimize(Route(corners), Route(straight), texts).Where(l => l.NoteType == NoteType.Corner).ToList();
            Assert.DoesNotContain(texts, t => t.Contains("No optimization"));
            Assert.Equal(Severity.Fast, notes[3].Severity);
        }

        /// <summary>
        /// A recce of the route with Optimization on, the game's fast_lane.ai made from the fast
        /// line's route; the panel's messages are added to texts.
        /// </summary>
        private static List<NotesLine> Optimize(List<KeyValuePair<Point, int>> route, List<KeyValuePair<Point, int>> fastLine, List<string> texts)
        {
            var track = "recce_" + Guid.NewGuid().ToString("N");
            var game = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var ai = Path.Combine(game, "content", "tracks", track, "ai");
            Directory.CreateDirectory(ai);
            // The game's fast line: a 36-byte header, then x, y, z, distance and id from 1 for each
            // metre of the route, ended by an id that does not follow.
            using (var writer = new BinaryWriter(File.Create(Path.Combine(ai, "fast_lane.ai"))))
            {
                writer.Write(new byte[36]);
                for (var i = 0; i < fastLine.Count; i += 4)
                {
                    writer.Write((float)fastLine[i].Key.X);
                    writer.Write((float)fastLine[i].Key.Y);
                    writer.Write((float)fastLine[i].Key.Z);
                    writer.Write((float)(i * 0.25));
                    writer.Write(i / 4 + 1);
                }

                writer.Write(new byte[20]);
            }

            var settings = Type.GetType("Codriver.Properties.Settings, Codriver").GetProperty("Default").GetValue(null);
            var folder = settings.GetType().GetProperty("Item", new[] { typeof(string) });
            var gameFolder = folder.GetValue(settings, new object[] { "AssettoCorsaFolder" });
            // The panel's messages go to a socket of the test.
            var panel = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 1000 } };
            var acConnect = new AcConnect();
            acConnect.Open("localhost", ((IPEndPoint)panel.Client.LocalEndPoint).Port, 0);
            var programConnect = Type.GetType("Codriver.Program, Codriver").GetField("AcConnect");
            var programAcConnect = programConnect.GetValue(null);
            // MessageBoxPy makes its two labels once, on the connection of its first message.
            var labels = new[] { "_labelMessageBox", "_labelText" }.Select(name => Type.GetType("Codriver.MessageBoxPy, Codriver").GetField(name, BindingFlags.NonPublic | BindingFlags.Static)).ToArray();
            var labelValues = labels.Select(label => label.GetValue(null)).ToArray();
            try
            {
                folder.SetValue(settings, game + Path.DirectorySeparatorChar, new object[] { "AssettoCorsaFolder" });
                programConnect.SetValue(null, acConnect);
                labels[0].SetValue(null, null);

                var lines = DoRecce(track, route, true).NotesData.NotesLines;

                try
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    while (true)
                    {
                        texts.Add(Encoding.UTF8.GetString(panel.Receive(ref remote)));
                    }
                }
                catch (SocketException)
                {
                }

                return lines;
            }
            finally
            {
                labels[0].SetValue(null, labelValues[0]);
                labels[1].SetValue(null, labelValues[1]);
                programConnect.SetValue(null, programAcConnect);
                folder.SetValue(settings, gameFolder, new object[] { "AssettoCorsaFolder" });
                acConnect.Close();
                panel.Close();
                Directory.Delete(game, true);
            }
        }

        [Fact]
        public void ShippedNetworkClassifiesCornerProfiles()
        {
            var network = new NeuralNetwork("");

            Assert.Equal(4, network.Network.OutputCount);
            // Steady, opening and tightening corners.
            Assert.Equal(1, network.Compute(NeuralNetwork.NormalizeCurvatures("60;120;120;120;120;120;120;120;120;120;120;120;60", network.Network.InputCount)));
            Assert.Equal(2, network.Compute(NeuralNetwork.NormalizeCurvatures("200;190;175;160;150;135;120;110;100;90;80;70", network.Network.InputCount)));
            Assert.Equal(3, network.Compute(NeuralNetwork.NormalizeCurvatures("70;80;90;100;110;120;135;150;160;175;190;200", network.Network.InputCount)));
            network.Close();
        }
    }
}
