// Stands in for the game's telemetry: drives the car along a route and writes the shared-memory pages
// (acpmf_static, acpmf_physics, acpmf_graphics in the temp folder) that AssettoCorsa reads.
namespace Game
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.MemoryMappedFiles;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using AssettoCorsaSharedMemory;

    static class Telemetry
    {
        /// <summary>
        /// Game status, written to the graphics page.
        /// </summary>
        public static Codriver.AcStatus Status = Codriver.AcStatus.AcLive;

        /// <summary>
        /// Car position x, y, z now.
        /// </summary>
        public static float[] Position = new float[3];

        /// <summary>
        /// Car speed now.
        /// </summary>
        public static float SpeedKmh;

        /// <summary>
        /// Lock of the drive.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Brake pedal.
        /// </summary>
        private static float _brake;

        /// <summary>
        /// Heading in radians: 0 along -z, rising as the car turns right (towards +x).
        /// </summary>
        private static float _heading;

        /// <summary>
        /// Points of the drive under way, null when none.
        /// </summary>
        private static List<float[]> _route;

        /// <summary>
        /// Speed of the drive.
        /// </summary>
        private static double _kmh;

        /// <summary>
        /// Time since the drive started.
        /// </summary>
        private static Stopwatch _clock;

        /// <summary>
        /// Writer thread.
        /// </summary>
        private static Thread _thread;

        /// <summary>
        /// Writer runs until false.
        /// </summary>
        private static volatile bool _isRunning;

        /// <summary>
        /// Create the three files and write them every 10 ms until Stop.
        /// </summary>
        public static void Start()
        {
            var names = new[] { "acpmf_static", "acpmf_physics", "acpmf_graphics" };
            var types = new[] { typeof(StaticInfo), typeof(Physics), typeof(Graphics) };
            var files = new MemoryMappedFile[3];
            var views = new MemoryMappedViewAccessor[3];
            for (var i = 0; i < 3; i++)
            {
                var stream = new FileStream(Path.GetTempPath() + names[i], FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
                stream.SetLength(Marshal.SizeOf(types[i]));
                files[i] = MemoryMappedFile.CreateFromFile(stream, null, 0, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, false);
                views[i] = files[i].CreateViewAccessor();
            }

            _isRunning = true;
            _thread = new Thread(() =>
            {
                while (_isRunning)
                {
                    Move();
                    Marshal.StructureToPtr(new StaticInfo { CarModel = "test_car", PlayerName = "Driver" }, views[0].SafeMemoryMappedViewHandle.DangerousGetHandle(), false);
                    Marshal.StructureToPtr(new Physics { Brake = _brake, SpeedKmh = SpeedKmh, Heading = _heading }, views[1].SafeMemoryMappedViewHandle.DangerousGetHandle(), false);
                    Marshal.StructureToPtr(new Graphics { Status = Status, CarCoordinates = Position }, views[2].SafeMemoryMappedViewHandle.DangerousGetHandle(), false);
                    Thread.Sleep(10);
                }

                for (var i = 0; i < 3; i++)
                {
                    views[i].Dispose();
                    files[i].Dispose();
                    File.Delete(Path.GetTempPath() + names[i]);
                }
            });
            _thread.Start();
        }

        /// <summary>
        /// Stop writing and remove the files.
        /// </summary>
        public static void Stop()
        {
            _isRunning = false;
            _thread.Join();
        }

        /// <summary>
        /// Start driving a route in the background.
        /// </summary>
        /// <param name="file">Route file, one x,y,z point in metres a line.</param>
        /// <param name="kmh">Speed.</param>
        public static void Drive(string file, double kmh)
        {
            var route = File.ReadAllLines(file).Where(line => line.Trim() != "")
                .Select(line => line.Split(',').Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray()).ToList();
            lock (Lock)
            {
                _route = route;
                _kmh = kmh;
                _clock = Stopwatch.StartNew();
            }

            Console.WriteLine("drive start {0} at {1} km/h", file, kmh);
        }

        /// <summary>
        /// Set the brake pedal.
        /// </summary>
        /// <param name="value">Brake, 0 to 1.</param>
        public static void Brake(float value)
        {
            _brake = value;
        }

        /// <summary>
        /// Put the car where the drive has taken it; at the last point the car stops and the drive ends.
        /// </summary>
        private static void Move()
        {
            lock (Lock)
            {
                if (_route == null)
                {
                    return;
                }

                var left = _kmh / 3.6 * _clock.Elapsed.TotalSeconds;
                for (var i = 1; i < _route.Count; i++)
                {
                    var a = _route[i - 1];
                    var dx = _route[i][0] - a[0];
                    var dy = _route[i][1] - a[1];
                    var dz = _route[i][2] - a[2];
                    var length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    _heading = (float)Math.Atan2(dx, -dz);
                    if (left < length)
                    {
                        var f = (float)(left / length);
                        Position = new[] { a[0] + f * dx, a[1] + f * dy, a[2] + f * dz };
                        SpeedKmh = (float)_kmh;
                        return;
                    }

                    left -= length;
                }

                Position = _route[_route.Count - 1];
                SpeedKmh = 0;
                _route = null;
                Console.WriteLine("drive done");
            }
        }
    }
}
