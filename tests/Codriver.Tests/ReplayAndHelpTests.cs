/*
 * Calls Program's private event handlers directly by reflection, passing made graphics updates and
 * game events, and reads what they send through an AcConnect pointed at a local UDP socket that
 * plays the game. The first test follows the replay state: entering replay, a position event, and
 * leaving replay, checking CurrentPoint after each step. The second test checks that the help
 * button sets Status from Wait to Help. It then checks that CheckIpa returns the first address
 * whose page answers, or an empty string when no address answers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using AcConnectLib;
using AssettoCorsaSharedMemory;
using Xunit;

namespace Codriver.Tests
{
    public class ReplayAndHelpTests
    {
        /// <summary>
        /// Binding flags for Program's non-public static members.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Static;
        /// <summary>
        /// Program is found by its assembly-qualified name, so its private members are reached only
        /// through reflection.
        /// </summary>
        private static readonly Type Program = Type.GetType("Codriver.Program, Codriver");

        /// <summary>
        /// The game's replay status sends method 102 and, once a ping has come, the position is the
        /// ping's; leaving replay sends 103 and the game's coordinates are used again.
        /// </summary>
        [Fact]
        public void ReplayTakesThePositionFromThePings()
        {
            // Port 0 lets the system choose a free port; the AcConnect below sends to it.
            using (var game = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With a 5 s timeout, Receive throws a SocketException instead of hanging when no
                // message comes.
                game.Client.ReceiveTimeout = 5000;
                var acConnect = new AcConnect();
                acConnect.Open("localhost", ((IPEndPoint)game.Client.LocalEndPoint).Port, 0);
                try
                {
                    Program.GetField("AcConnect").SetValue(null, acConnect);
                    // The asserts below read this one reference after each call, so they rely on
                    // Program changing the fields of this same Point.
                    var point = (Point)Program.GetField("CurrentPoint", Flags).GetValue(null);

                    // No position event has come yet, so the point takes the game's x of 1.
                    Graphics(AcStatus.AcReplay, 1);
                    Assert.Contains("\"method\":102", Receive(game));
                    Assert.Equal(1, point.X);
                    Raise(new AcEvent { eventtype = 12, posX = 7, posY = 8, posZ = 9, speed = 50 });
                    // Another replay update follows the event, and the point then holds 7, 8, 9,
                    // not the game's x of 1.
                    Graphics(AcStatus.AcReplay, 1);
                    Assert.Equal(new[] { 7.0, 8, 9 }, new[] { point.X, point.Y, point.Z });

                    Graphics(AcStatus.AcLive, 2);
                    Assert.Contains("\"method\":103", Receive(game));
                    // Out of replay, the game's x of 2 is used again.
                    Assert.Equal(2, point.X);
                }
                finally
                {
                    acConnect.Close();
                }
            }
        }

        /// <summary>
        /// Help in Wait asks the main loop for the Browser, on the first server whose index page
        /// answers; with none, no server is named.
        /// </summary>
        [Fact]
        public void HelpOpensOnTheServerThatAnswers()
        {
            Program.GetField("Status", Flags).SetValue(null, MainStatus.Wait);
            Raise(new AcEvent { eventtype = 3, button = "buttonHelp" });
            Assert.Equal(MainStatus.Help, Program.GetField("Status", Flags).GetValue(null));
            // Status is set back to Wait so the next steps start from the same state.
            Program.GetField("Status", Flags).SetValue(null, MainStatus.Wait);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener only finds a free port; it is stopped so HttpListener can take that
            // port.
            listener.Stop();
            var site = new HttpListener();
            site.Prefixes.Add("http://127.0.0.1:" + port + "/codriver/");
            site.Start();
            try
            {
                // The callback answers a single request with the 4-byte body "help".
                site.BeginGetContext(result =>
                {
                    var context = site.EndGetContext(result);
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("help"), 0, 4);
                    context.Response.Close();
                }, null);
                var local = "127.0.0.1:" + port;
                // Nothing is expected to listen on port 1, so the first address fails and the
                // second, which answers, is returned.
                Assert.Equal(local, Program.GetMethod("CheckIpa").Invoke(null, new object[] { "127.0.0.1:1", local }));
                // When neither address answers, the result is an empty string.
                Assert.Equal("", Program.GetMethod("CheckIpa").Invoke(null, new object[] { "127.0.0.1:1", "127.0.0.1:1" }));
            }
            finally
            {
                site.Close();
            }
        }

        /// <summary>
        /// Only the status and the car's x are set; the handler gets a null sender.
        /// </summary>
        private static void Graphics(AcStatus status, float x)
        {
            var graphics = new Graphics { Status = status, CarCoordinates = new[] { x, 0f, 0f } };
            Program.GetMethod("ac_GraphicsInfoUpdated", Flags).Invoke(null, new object[] { null, new GraphicsEventArgs { Graphics = graphics } });
        }

        private static void Raise(AcEvent acEvent)
        {
            Program.GetMethod("OnAcEventRaised", Flags).Invoke(null, new object[] { null, new AcEventRaisedArgs(acEvent) });
        }

        /// <summary>
        /// Blocks until a datagram arrives or the socket's ReceiveTimeout runs out.
        /// </summary>
        private static string Receive(UdpClient game)
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            return Encoding.UTF8.GetString(game.Receive(ref remote));
        }
    }
}
