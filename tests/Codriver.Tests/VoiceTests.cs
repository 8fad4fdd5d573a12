using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Codriver;
using Xunit;

namespace Codriver.Tests
{
    public class VoiceTests
    {
        /// <summary>
        /// A note array goes through the CSCore replacement to one WAV file: its clips in order,
        /// PauseDuration of silence where pause stood, the key with no clip skipped; after "close"
        /// the voice takes no more messages.
        /// </summary>
        [Fact]
        public void NotesPlayAsOneWavFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "voice-" + Guid.NewGuid());
            var voiceDir = Path.Combine(dir, "Voiceen");
            var soundDir = Path.Combine(dir, "sound");
            System.IO.Directory.CreateDirectory(voiceDir);
            System.IO.Directory.CreateDirectory(soundDir);
            // Square waves louder than 1000 after one quiet sample: Voice keeps each from its first
            // loud sample up to, not including, its last.
            WriteWav(Path.Combine(voiceDir, "left_three.wav"), Square(2205, 50));
            WriteWav(Path.Combine(voiceDir, "over_crest.wav"), Square(1103, 20));
            WriteWav(Path.Combine(voiceDir, "pause.wav"), new short[100]);
            var oldSoundDir = Environment.GetEnvironmentVariable("CODRIVER_SOUND_DIR");
            Environment.SetEnvironmentVariable("CODRIVER_SOUND_DIR", soundDir);
            try
            {
                // Voice.Play reads the pause from Program.AppSettings.
                var appSettings = new AppSettings { PauseDuration = 0.1, AudioVolume = 10 };
                Type.GetType("Codriver.Program, Codriver").GetField("AppSettings").SetValue(null, appSettings);
                var voice = new Voice(voiceDir, appSettings);
                voice.SendMessage(new[] { "left three", "pause", "missing", "over crest" });
                voice.SendMessage("close");
                for (int i = 0; i < 500 && !voice.IsMessageQueueEmpty(); i++) Thread.Sleep(10);
                voice.SendMessage(new[] { "left three" });
                Thread.Sleep(300);
                Assert.False(voice.IsMessageQueueEmpty());

                var sounds = System.IO.Directory.GetFiles(soundDir);
                Assert.Single(sounds);
                var bytes = File.ReadAllBytes(sounds[0]);
                var samples = new short[(bytes.Length - 44) / 2];
                Buffer.BlockCopy(bytes, 44, samples, 0, samples.Length * 2);
                Assert.Equal(2203 + 2205 + 1101, samples.Length);
                // Crossings of zero tell the clips apart: 4 per 100 samples, then 10.
                Assert.InRange(Crossings(samples, 200, 2000), 70, 74);
                Assert.InRange(Crossings(samples, 4408 + 200, 4408 + 1000), 78, 82);
                Assert.True(samples.Skip(2203 + 1100).Take(1105).All(s => Math.Abs((int)s) <= 1000));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CODRIVER_SOUND_DIR", oldSoundDir);
                System.IO.Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// For the shipped grammar, GenerateVoiceFiles lists exactly the clips of the shipped
        /// Voiceen folder, pause.wav aside.
        /// </summary>
        [Fact]
        public void ShippedVoiceHoldsEveryClipOfTheGrammar()
        {
            var grammar = new Grammar();
            Assert.True(Grammar.Load(grammar, "en"));
            var lexicon = new Dictionary<string, string>();
            foreach (var notesMode in grammar.Rules.Select(r => r.NotesMode).Distinct())
            {
                Grammar.CreateTerminology(grammar, "en", notesMode);
                Grammar.GenerateVoiceFiles(lexicon, grammar, notesMode);
            }

            var shipped = System.IO.Directory.GetFiles(new DataDirectory().GetInstall() + "Voiceen").Select(Path.GetFileName);
            Assert.Equal(lexicon.Keys.Concat(new[] { "pause.wav" }).OrderBy(n => n), shipped.OrderBy(n => n));
        }

        /// <summary>
        /// Each note that GenerateNotes gives for rules of no notes mode names a clip that
        /// GenerateVoiceFiles lists: with a fixed profile or length, no distance, and a comment
        /// missing from the glossary.
        /// </summary>
        [Fact]
        public void EveryNoteOfTheRulesHasAClip()
        {
            var grammar = new Grammar();
            Assert.True(Grammar.Load(grammar, "en"));
            grammar.Rules = new[]
            {
                new Rule { Direction = Direction.Right, Gen = "$direction+$distance" },
                new Rule { CornerProfile = CornerProfile.Opens, Gen = "$direction+$cornerProfile" },
                new Rule { CornerLength = CornerLength.Long, Gen = "$commentsBefore,$severity+$cornerLength" },
            };
            Grammar.CreateTerminology(grammar, "en", NotesMode.DESC);
            var lexicon = new Dictionary<string, string>();
            Grammar.GenerateVoiceFiles(lexicon, grammar, NotesMode.DESC);

            var notes = new string[0];
            Grammar.GenerateNotes(ref notes, grammar, NotesMode.DESC, new NotesLine { Direction = Direction.Right }, Distance.None, "en", Direction.Right);
            Grammar.GenerateNotes(ref notes, grammar, NotesMode.DESC, new NotesLine { Direction = Direction.Left, CornerProfile = CornerProfile.Opens }, Distance.D100, "en", Direction.Left);
            var commented = new NotesLine { Direction = Direction.Left, Severity = Severity.Kay, CornerLength = CornerLength.Long };
            commented.CommentsBefore.Comment = new[] { "caution", "nosuchcomment" };
            Grammar.GenerateNotes(ref notes, grammar, NotesMode.DESC, commented, Distance.D100, "en", Direction.Left);

            Assert.Equal(new[] { "right", "left_opens", "caution", "", "kay_long" }, notes);
            Assert.All(notes.Where(n => n != ""), n => Assert.Contains(n + ".wav", lexicon.Keys));
        }

        private static short[] Square(int count, int period)
        {
            return Enumerable.Range(0, count).Select(i => (short)(i == 0 ? 0 : i % period < period / 2 ? 8000 : -8000)).ToArray();
        }

        private static int Crossings(short[] samples, int from, int to)
        {
            int count = 0;
            for (int i = from + 1; i < to; i++)
                if ((samples[i - 1] < 0) != (samples[i] < 0)) count++;
            return count;
        }

        /// <summary>
        /// 22050 Hz 16-bit mono WAV
        /// </summary>
        private static void WriteWav(string path, short[] samples)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + samples.Length * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(22050);
                writer.Write(44100);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples.Length * 2);
                foreach (short s in samples) writer.Write(s);
            }
        }
    }
}
