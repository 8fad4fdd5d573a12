using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AcConnectLib;
using Xunit;

namespace Codriver.Tests
{
    public class PanelTests
    {
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Static;
        private static readonly Type Program = Type.GetType("Codriver.Program, Codriver");

        /// <summary>
        /// Button presses sent over the loopback as the game-side app sends them reach Program's
        /// handler through AcConnect: Next pages through every settings page and back to the empty
        /// one, Previous from there wraps to the repeat button, Plus and Minus change the
        /// count-down and keep it at 0 or more; each label text comes back over the loopback.
        /// </summary>
        [Fact]
        public void ButtonsPageThroughAndChangeTheSettings()
        {
            var receivePort = FreePort();
            using (var game = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                game.Client.ReceiveTimeout = 5000;
                var acConnect = new AcConnect();
                acConnect.Open("localhost", ((IPEndPoint)game.Client.LocalEndPoint).Port, receivePort);
                try
                {
                    acConnect.AcEventRaised += (EventHandler<AcEventRaisedArgs>)Delegate.CreateDelegate(typeof(EventHandler<AcEventRaisedArgs>), Program.GetMethod("OnAcEventRaised", Flags));
                    Program.GetField("AcConnect").SetValue(null, acConnect);
                    Program.GetField("AppSettings").SetValue(null, new AppSettings { Countdown = 0, AudioVolume = 5, BrakingInertiaFactorTarmac = 0.5, CallAnticipationSpan1 = 1, CallAnticipationSpan2 = 2, UiSize = 1, NotesMode = NotesMode.DESC, Language = "en", RepeatButton = 3 });
                    Program.GetField("Status", Flags).SetValue(null, MainStatus.Wait);
                    Program.GetField("_statusDisplay", Flags).SetValue(null, DisplayStatus.None);
                    Lap.CurrentLap = 0;
                    Lap.FinalLap = 1;
                    Program.GetMethod("InitializeAcUi", Flags).Invoke(null, null);
                    Send(game, receivePort, "{\"eventtype\":6,\"trackconfiguration\":\"/paneltrack\"}");

                    var pages = new[] { "Count : 0", "Laps : 0/1", "Vol : 5", "Track: Tarmac", "Brake : 0.500", "Best : ##:##.#", "CAS1 : 1", "CAS2 : 2", "Size: 1",
                        "Mode : DESC", "Lang : en", "Optm : False", "Sensibility: 7", "Quiet : False", "Clock: Right", "RptButton : 3", "" };
                    foreach (var page in pages)
                    {
                        Assert.Equal(page, Press(game, receivePort, "buttonNext"));
                    }
                    Assert.Equal("RptButton : 3", Press(game, receivePort, "buttonPrevious"));

                    Assert.Equal("", Press(game, receivePort, "buttonNext"));
                    Assert.Equal("Count : 0", Press(game, receivePort, "buttonNext"));
                    Assert.Equal("Count : 1", Press(game, receivePort, "buttonPlus"));
                    Assert.Equal("Count : 0", Press(game, receivePort, "buttonMin"));
                    Assert.Equal("Count : 0", Press(game, receivePort, "buttonMin"));

                    // A new-session event without its separator throws in the handler: the next
                    // press is still answered, and the lock is free for the main loop.
                    Send(game, receivePort, "{\"eventtype\":6,\"trackconfiguration\":\"paneltrack\"}");
                    Assert.Equal("Count : 1", Press(game, receivePort, "buttonPlus"));
                    var programLock = Program.GetField("Lock", Flags).GetValue(null);
                    Assert.True(Monitor.TryEnter(programLock, 1000));
                    Monitor.Exit(programLock);
                }
                finally
                {
                    acConnect.Close();
                    BestTime.Close();
                }
            }
        }

        /// <summary>
        /// Sends a button press and returns the next text set on labelDisplay
        /// </summary>
        private static string Press(UdpClient game, int port, string button)
        {
            Send(game, port, "{\"eventtype\":3,\"button\":\"" + button + "\"}");
            var remote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                var json = Encoding.UTF8.GetString(game.Receive(ref remote));
                var text = Regex.Match(json, "\"method\":10,\"control\":\"labelDisplay\".*\"text\":\"([^\"]*)\"");
                if (text.Success) return Regex.Unescape(text.Groups[1].Value);
            }
        }

        private static void Send(UdpClient game, int port, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            game.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        private static int FreePort()
        {
            using (var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            }
        }
    }
}
