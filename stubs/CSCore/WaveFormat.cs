// Stands in for CSCore's wave format, wave source and AppendSource.
using System;

namespace CSCore
{
    public enum AudioEncoding
    {
        Pcm = 1
    }

    /// <summary>
    /// Sample rate, bits per sample and channels of a PCM stream
    /// </summary>
    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bits, int channels, AudioEncoding encoding)
        {
            SampleRate = sampleRate;
            BitsPerSample = bits;
            Channels = channels;
            Encoding = encoding;
        }

        public int SampleRate { get; }
        public int BitsPerSample { get; }
        public int Channels { get; }
        public AudioEncoding Encoding { get; }

        public int BytesPerSecond
        {
            get { return SampleRate * Channels * BitsPerSample / 8; }
        }
    }

    /// <summary>
    /// A source of 16-bit PCM samples
    /// </summary>
    public interface IWaveSource
    {
        WaveFormat WaveFormat { get; }

        /// <summary>
        /// Every sample the source gives, interleaved by channel
        /// </summary>
        short[] ReadSamples();
    }

    public static class SourceExtensions
    {
        /// <summary>
        /// Builds the next stage of the chain on input
        /// </summary>
        public static void AppendSource<TInput, TResult>(this TInput input, Func<TInput, TResult> func, out TResult outputSource)
        {
            outputSource = func(input);
        }
    }

    /// <summary>
    /// 16-bit PCM made by a function on demand
    /// </summary>
    internal class WaveSource : IWaveSource
    {
        private readonly Func<short[]> _read;

        public WaveSource(WaveFormat waveFormat, Func<short[]> read)
        {
            WaveFormat = waveFormat;
            _read = read;
        }

        public WaveFormat WaveFormat { get; }

        public short[] ReadSamples()
        {
            return _read();
        }

        /// <summary>
        /// Rounds and clips to the 16-bit range
        /// </summary>
        internal static short[] ToPcm16(double[] samples)
        {
            var pcm = new short[samples.Length];
            for (int i = 0; i < samples.Length; i++)
                pcm[i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(samples[i])));
            return pcm;
        }
    }
}
