using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Codriver.Tests
{
    public class RepeatTests
    {
        /// <summary>
        /// A press of the repeat button on the stand-in wheel, read by Program's worker, sends the
        /// notes still ahead to the voice again; another button does nothing.
        /// </summary>
        [Fact]
        public void RepeatButtonSendsNotesAhead()
        {
            var dir = Path.Combine(Path.GetTempPath(), "repeat-" + Guid.NewGuid());
            System.IO.Directory.CreateDirectory(dir);
            var wheel = Path.Combine(dir, "wheel.txt");
            File.WriteAllText(wheel, "");
            // The old value is kept so the finally block can put it back; setting null removes the
            // variable if it was unset.
            var oldWheel = Environment.GetEnvironmentVariable("CODRIVER_WHEEL");
            Environment.SetEnvironmentVariable("CODRIVER_WHEEL", wheel);

            var program = Type.GetType("Codriver.Program, Codriver");
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            var worker = (BackgroundWorker)program.GetField("RepeatButtonWorker", flags).GetValue(null);
            // Main sets WorkerReportsProgress when it wires the worker.
            if (!worker.WorkerReportsProgress)
            {
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                // Wiring only while the flag is unset keeps a second run in the same process from
                // adding each handler twice, which would send every note twice per press.
                worker.DoWork += (DoWorkEventHandler)Delegate.CreateDelegate(typeof(DoWorkEventHandler), program.GetMethod("buttonWorker_DoWork", flags));
                worker.ProgressChanged += (ProgressChangedEventHandler)Delegate.CreateDelegate(typeof(ProgressChangedEventHandler), program.GetMethod("buttonWorker_ProgressChanged", flags));
            }

            // Repeat button 3 is the wheel's button 2.
            var settings = new AppSettings { RepeatButton = 3 };
            program.GetField("AppSettings").SetValue(null, settings);
            var passed = new[] { "left", "three" };
            var ahead1 = new[] { "right", "four" };
            var ahead2 = new[] { "left", "two" };
            // At distance 100 the note at 50 is behind the car, and the notes at 150 and 250 are
            // ahead.
            RaceProcess.ElapsedDistance = 100;
            RaceProcess.NotesQueue = new Queue<NotesCalled>(new[]
            {
                new NotesCalled { ElapsedDistance = 50, Notes = passed },
                new NotesCalled { ElapsedDistance = 150, Notes = ahead1 },
                new NotesCalled { ElapsedDistance = 250, Notes = ahead2 }
            });

            // The voice's thread ends on "close", so what is sent after it stays in its queue.
            var voice = new Voice(System.IO.Directory.CreateDirectory(Path.Combine(dir, "Voice")).FullName, settings);
            voice.SendMessage("close");
            while (!voice.IsMessageQueueEmpty()) Thread.Sleep(10);
            // The previous voice is kept so the finally block can restore it for other tests.
            var oldVoice = program.GetField("_voice", flags).GetValue(null);
            program.GetField("_voice", flags).SetValue(null, voice);
            // The test locks this private queue before reading it, since the worker's thread may
            // add to it at the same time.
            var sent = (Queue<string[]>)typeof(Voice).GetField("_msgQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(voice);
            try
            {
                // Main starts the worker from its own thread, which has no synchronisation context.
                var start = new Thread(() => worker.RunWorkerAsync());
                start.Start();
                start.Join();
                // Half a second for the worker to start reading the wheel file before any line is
                // appended.
                Thread.Sleep(500);

                // Button 5 is not the repeat button, so nothing may be queued after the wait.
                File.AppendAllText(wheel, "5\n");
                Thread.Sleep(500);
                lock (sent) Assert.Empty(sent);

                File.AppendAllText(wheel, "2\n");
                // Waits at most 5 s (50 × 100 ms) for both notes ahead to arrive.
                for (int i = 0; i < 50 && sent.Count < 2; i++) Thread.Sleep(100);
                lock (sent) Assert.Equal(new[] { ahead1, ahead2 }, sent.ToArray());
                // Only the two notes ahead are left in the race's queue; the one already passed is
                // gone.
                Assert.Equal(new[] { 150.0, 250.0 }, RaceProcess.NotesQueue.Select(n => n.ElapsedDistance));
            }
            finally
            {
                worker.CancelAsync();
                // Waits at most 5 s for the worker to stop before the shared fields are put back.
                for (int i = 0; i < 50 && worker.IsBusy; i++) Thread.Sleep(100);
                program.GetField("_voice", flags).SetValue(null, oldVoice);
                // An empty queue keeps these notes from reaching other tests.
                RaceProcess.NotesQueue = new Queue<NotesCalled>();
                Environment.SetEnvironmentVariable("CODRIVER_WHEEL", oldWheel);
                System.IO.Directory.Delete(dir, true);
            }
        }
    }
}
