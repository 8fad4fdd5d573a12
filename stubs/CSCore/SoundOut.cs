// Stands in for CSCore's sound outputs, the sound device: Play writes what would be heard to a
// WAV file in the folder named by CODRIVER_SOUND_DIR (else the temp folder).
using System;
using System.IO;

namespace CSCore.SoundOut
{
    public interface ISoundOut : IDisposable
    {
        float Volume { get; set; }
        void Initialize(IWaveSource source);
        void Play();
        void Stop();
    }

    public class WasapiOut : WaveFileOut
    {
        /// <summary>
        /// No WASAPI here
        /// </summary>
        public static bool IsSupportedOnCurrentPlatform
        {
            get { return false; }
        }
    }

    public class DirectSoundOut : WaveFileOut
    {
    }

    /// <summary>
    /// Writes each sound played, scaled by Volume, to its own WAV file
    /// </summary>
    public abstract class WaveFileOut : ISoundOut
    {
        private static readonly object FileLock = new object();
        private static long _lastTicks;
        private IWaveSource _source;

        public float Volume { get; set; } = 1f;

        public void Initialize(IWaveSource source)
        {
            _source = source;
        }

        public void Play()
        {
            short[] samples = _source.ReadSamples();
            WaveFormat format = _source.WaveFormat;
            string folder = Environment.GetEnvironmentVariable("CODRIVER_SOUND_DIR") ?? Path.GetTempPath();
            string path;
            // File names follow the clock, one tick apart at least, so they are unique and increase
            lock (FileLock)
            {
                _lastTicks = Math.Max(DateTime.UtcNow.Ticks, _lastTicks + 1);
                path = Path.Combine(folder, string.Format("sound{0:D19}.wav", _lastTicks));
            }

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                int dataSize = samples.Length * 2;
                writer.Write(new[] { 'R', 'I', 'F', 'F' });
                writer.Write(36 + dataSize);
                writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                writer.Write(16);
                writer.Write((short)format.Encoding);
                writer.Write((short)format.Channels);
                writer.Write(format.SampleRate);
                writer.Write(format.BytesPerSecond);
                writer.Write((short)(format.Channels * format.BitsPerSample / 8));
                writer.Write((short)format.BitsPerSample);
                writer.Write(new[] { 'd', 'a', 't', 'a' });
                writer.Write(dataSize);
                foreach (short sample in samples)
                    writer.Write((short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(sample * Volume))));
            }
            Console.WriteLine("sound: {0} {1} samples", path, samples.Length);
        }

        /// <summary>
        /// The file is whole once Play returns
        /// </summary>
        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
