// Stand-in for the game (the host) and its game-side app: listens for the program's calls on UDP
// 11367, prints each on one line, sends events to 11366, and writes the telemetry (Telemetry.cs).
// Commands on standard input, one a line: track CONFIGURATION/TRACK, press CONTROL, event N,
// drive FILE KMH, brake VALUE, status off|replay|live|pause, wait SECONDS, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using AcConnectLib;
using Codriver;

namespace Game
{
    internal static class Program
    {
        /// <summary>
        /// Socket bound to 11367
        /// </summary>
        private static UdpClient _udp;
        /// <summary>
        /// Where the program receives events
        /// </summary>
        private static readonly IPEndPoint ProgramEndPoint = new IPEndPoint(IPAddress.Loopback, 11366);
        /// <summary>
        /// "configuration/track", sent with event 6
        /// </summary>
        private static string _trackConfiguration = "/testtrack";
        /// <summary>
        /// Count-down events not yet sent; method 101 cancels them
        /// </summary>
        private static readonly List<Timer> Countdown = new List<Timer>();

        private static void Main()
        {
            Telemetry.Start();
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 11367));
            new Thread(Receive) { IsBackground = true }.Start();
            Console.WriteLine("listening on 11367, events to 11366");
            // Pings while the status is replay, every 100 ms
            var ping = new Timer(_ =>
            {
                if (Telemetry.Status == AcStatus.AcReplay)
                {
                    var position = Telemetry.Position;
                    SendEvent(new AcEvent { eventtype = (int)EventType.OnPosition, posX = position[0], posY = position[1], posZ = position[2], speed = Telemetry.SpeedKmh });
                }
            }, null, 100, 100);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                switch (words[0])
                {
                    case "track":
                        _trackConfiguration = words[1];
                        SendEvent(new AcEvent { eventtype = (int)EventType.OnGetTrackConfiguration, trackconfiguration = _trackConfiguration });
                        break;
                    case "press":
                        SendEvent(new AcEvent { eventtype = (int)EventType.OnButtonClick, button = words[1] });
                        break;
                    case "event":
                        SendEvent(new AcEvent { eventtype = int.Parse(words[1]), trackconfiguration = _trackConfiguration });
                        break;
                    case "drive":
                        Telemetry.Drive(words[1], double.Parse(words[2], CultureInfo.InvariantCulture));
                        break;
                    case "brake":
                        Telemetry.Brake(float.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "status":
                        Telemetry.Status = (AcStatus)Enum.Parse(typeof(AcStatus), "Ac" + words[1], true);
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                        break;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
            }

            ping.Dispose();
            StopCountdown();
            Telemetry.Stop();
            _udp.Close();
        }

        /// <summary>
        /// Prints and answers each call of the program
        /// </summary>
        private static void Receive()
        {
            var serializer = new JavaScriptSerializer();
            var remote = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                while (true)
                {
                    var acData = serializer.Deserialize<AcData>(Encoding.UTF8.GetString(_udp.Receive(ref remote)));
                    Console.WriteLine(Describe(acData));
                    switch ((AcMethod)acData.method)
                    {
                        case AcMethod.GetTrackConfiguration:
                            SendEvent(new AcEvent { eventtype = (int)EventType.OnGetTrackConfiguration, trackconfiguration = _trackConfiguration });
                            break;
                        case AcMethod.StartTime:
                            StartCountdown(acData.ints);
                            break;
                        case AcMethod.StopTime:
                            StopCountdown();
                            break;
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// One readable line, e.g. "recv method=10 SetText control=labelDisplay text=<READY>"
        /// </summary>
        private static string Describe(AcData acData)
        {
            var line = String.Format("recv method={0} {1} control={2}", acData.method, (AcMethod)acData.method, acData.control);
            if (acData.window != null) line += " window=" + acData.window;
            if (acData.ints != null) line += " ints=" + String.Join(",", acData.ints);
            if (acData.doubles != null) line += " doubles=" + String.Join(",", acData.doubles.Select(d => d.ToString(CultureInfo.InvariantCulture)));
            if (acData.text != null) line += " text=" + acData.text.Replace("\n", "\\n");
            return line;
        }

        /// <summary>
        /// Events 8, 9, 10 and 11 at 30, 15, 10 and 5 s before the start time (year, month, day,
        /// hour, minute, second UTC); those already past are sent at once
        /// </summary>
        private static void StartCountdown(int[] ints)
        {
            StopCountdown();
            var startTime = new DateTime(ints[0], ints[1], ints[2], ints[3], ints[4], ints[5], DateTimeKind.Utc);
            var events = new[] { EventType.On30Seconds, EventType.On15Seconds, EventType.On10Seconds, EventType.On5Seconds };
            var seconds = new[] { 30, 15, 10, 5 };
            lock (Countdown)
            {
                for (var i = 0; i < events.Length; i++)
                {
                    var acEvent = new AcEvent { eventtype = (int)events[i] };
                    var due = (long)(startTime.AddSeconds(-seconds[i]) - DateTime.UtcNow).TotalMilliseconds;
                    if (due <= 0)
                    {
                        SendEvent(acEvent);
                    }
                    else
                    {
                        Countdown.Add(new Timer(_ => SendEvent(acEvent), null, due, Timeout.Infinite));
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the count-down events not yet sent
        /// </summary>
        private static void StopCountdown()
        {
            lock (Countdown)
            {
                foreach (var timer in Countdown) timer.Dispose();
                Countdown.Clear();
            }
        }

        /// <summary>
        /// Sends one event to the program
        /// </summary>
        private static void SendEvent(AcEvent acEvent)
        {
            var bytes = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(acEvent));
            lock (_udp)
            {
                _udp.Send(bytes, bytes.Length, ProgramEndPoint);
            }
        }
    }
}
