using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Codriver.Tests
{
    public class TelemetryTests
    {
        /// <summary>
        /// What the game stand-in's telemetry writes reaches Program's handlers through the three
        /// events of the shared-memory replacement, wired as Main wires them; at the end of the
        /// route the car stops at the last point. The types are reached by name, since the program
        /// and the stand-in both compile them.
        /// </summary>
        [Fact]
        public void StandInTelemetryReachesProgram()
        {
            var program = Type.GetType("Codriver.Program, Codriver");
            var telemetry = Type.GetType("Game.Telemetry, Game");
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            Func<string, object> field = name => program.GetField(name, flags).GetValue(null);
            var route = Path.GetTempFileName();
            File.WriteAllText(route, "0,0,0\n10,1,0\n");
            var ac = Activator.CreateInstance(Type.GetType("AssettoCorsaSharedMemory.AssettoCorsa, Codriver"));
            foreach (var page in new[] { "StaticInfo:StaticInfo:1000", "Physics:PhysicsInfo:10", "Graphics:GraphicsInfo:10" })
            {
                var names = page.Split(':');
                ac.GetType().GetField(names[0] + "Interval").SetValue(ac, int.Parse(names[2]));
                var updated = ac.GetType().GetEvent(names[0] + "Updated");
                updated.AddEventHandler(ac, Delegate.CreateDelegate(updated.EventHandlerType, program.GetMethod("ac_" + names[1] + "Updated", flags)));
            }

            telemetry.GetMethod("Start").Invoke(null, null);
            ac.GetType().GetMethod("Start").Invoke(ac, null);
            try
            {
                telemetry.GetMethod("Brake").Invoke(null, new object[] { 0.5f });
                telemetry.GetMethod("Drive").Invoke(null, new object[] { route, 18.0 });
                // y is between 0 and 1 only while the car is on the route.
                var point = (Point)field("CurrentPoint");
                program.GetField("_carModel", flags).SetValue(null, null);
                var end = DateTime.Now.AddSeconds(5);
                while (!(point.Y > 0 && field("_carModel") != null) && DateTime.Now < end) Thread.Sleep(10);
                Assert.Equal(18, (double)field("_speedKmh"), 3);
                Assert.Equal(90, field("_heading"));
                Assert.Equal(0.5, field("_brake"));
                Assert.Equal("test_car Driver AcLive", field("_carModel") + " " + field("_driver") + " " + field("_acStatus"));

                while (point.X < 10 && DateTime.Now < end) Thread.Sleep(10);
                Thread.Sleep(50);
                Assert.Equal(new[] { 10.0, 1.0, 0.0, 0.0 }, new[] { point.X, point.Y, point.Z, (double)field("_speedKmh") });
            }
            finally
            {
                ac.GetType().GetMethod("Stop").Invoke(ac, null);
                telemetry.GetMethod("Stop").Invoke(null, null);
                File.Delete(route);
            }
        }
    }
}
