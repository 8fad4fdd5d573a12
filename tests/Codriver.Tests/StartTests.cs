using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Codriver.Tests
{
    public class StartTests
    {
        /// <summary>
        /// With the game stand-in running under the name acs, Main shows &lt;READY&gt; on the
        /// panel; once the stand-in quits, Main writes Settings.xml into the documents folder and
        /// returns.
        /// </summary>
        [Fact]
        public void MainShowsReadyAndSavesTheSettingsWhenTheGameQuits()
        {
            var folder = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var acs = Path.Combine(folder, "acs");
            File.Copy("/proc/self/exe", acs);
            // Redirecting input and output needs UseShellExecute off.
            var game = new Process { StartInfo = new ProcessStartInfo(acs, "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Game.exe") + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true } };
            var listening = new ManualResetEventSlim();
            var ready = new ManualResetEventSlim();
            game.OutputDataReceived += (sender, e) =>
            {
                // Data is null when the output stream ends.
                if (e.Data != null && e.Data.StartsWith("listening")) listening.Set();
                if (e.Data != null && e.Data.Contains("control=labelDisplay text=<READY>")) ready.Set();
            };
            // An exception thrown on Main's thread would not fail the test, so it is kept here and
            // asserted null.
            Exception error = null;
            // As a background thread, a Main that never returns cannot keep the test process
            // alive.
            var main = new Thread(() =>
            {
                try
                {
                    Type.GetType("Codriver.Program, Codriver").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                }
                catch (Exception exception)
                {
                    error = exception;
                }
            }) { IsBackground = true };
            game.Start();
            game.BeginOutputReadLine();
            try
            {
                Assert.True(listening.Wait(TimeSpan.FromSeconds(30)));
                main.Start();
                Assert.True(ready.Wait(TimeSpan.FromSeconds(30)));
                var settings = new DataDirectory().GetDocuments() + "Settings.xml";
                // Deleted after <READY>, so a file found later must come from Main writing it when
                // the game quits.
                File.Delete(settings);
                game.StandardInput.WriteLine("quit");
                // Main must return within 30 s of the quit.
                Assert.True(main.Join(TimeSpan.FromSeconds(30)));
                Assert.Null(error);
                Assert.True(File.Exists(settings));
            }
            finally
            {
                if (!game.HasExited) game.Kill();
                game.Dispose();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// A missing Settings.xml in the documents folder is copied from the install folder, and
        /// Rewrite writes a changed value back.
        /// </summary>
        [Fact]
        public void LoadCopiesTheInstalledSettingsAndRewriteWritesThemBack()
        {
            var directory = new DataDirectory();
            var fileName = directory.GetDocuments() + "Settings.xml";
            // Without a documents copy, Load has to copy the installed file.
            File.Delete(fileName);
            try
            {
                var settings = AppSettings.Load();
                // The copy must match the installed file text for text.
                Assert.Equal(File.ReadAllText(directory.GetInstall() + "Settings.xml"), File.ReadAllText(fileName));
                // Adding 7 guarantees a value different from the one loaded.
                settings.Countdown += 7;
                settings.Rewrite();
                // A fresh Load reads the file back, so an equal value shows Rewrite saved it.
                Assert.Equal(settings.Countdown, AppSettings.Load().Countdown);
            }
            finally
            {
                File.Delete(fileName);
            }
        }
    }
}
