// Stands in for CSCore's buffering source and 10-band equaliser.
using System;

namespace CSCore.Streams
{
    /// <summary>
    /// Holds the 16-bit PCM bytes written to it, up to its size
    /// </summary>
    public class WriteableBufferingSource : IWaveSource
    {
        private readonly byte[] _buffer;
        private int _length;

        public WriteableBufferingSource(WaveFormat waveFormat, int bufferSize)
        {
            WaveFormat = waveFormat;
            _buffer = new byte[bufferSize];
        }

        public WaveFormat WaveFormat { get; }

        public void Write(byte[] buffer, int offset, int count)
        {
            Array.Copy(buffer, offset, _buffer, _length, count);
            _length += count;
        }

        public short[] ReadSamples()
        {
            var samples = new short[_length / 2];
            Buffer.BlockCopy(_buffer, 0, samples, 0, samples.Length * 2);
            return samples;
        }
    }

    /// <summary>
    /// Peaking filter (biquad): boosts or cuts gain dB around a centre frequency, over a bandwidth
    /// in Hz
    /// </summary>
    public class EqFilter
    {
        internal readonly double B0, B1, B2, A1, A2;

        public EqFilter(int sampleRate, double centerFrequency, double bandWidth, double gain)
        {
            double a = Math.Pow(10, gain / 40);
            double w0 = 2 * Math.PI * centerFrequency / sampleRate;
            double alpha = Math.Sin(w0) * bandWidth / (2 * centerFrequency);
            double a0 = 1 + alpha / a;
            B0 = (1 + alpha * a) / a0;
            B1 = -2 * Math.Cos(w0) / a0;
            B2 = (1 - alpha * a) / a0;
            A1 = B1;
            A2 = (1 - alpha / a) / a0;
        }
    }

    /// <summary>
    /// One band of the equaliser, for each of channels
    /// </summary>
    public class EqFilterEntry
    {
        internal readonly int Channels;
        internal readonly EqFilter Filter;

        public EqFilterEntry(int channels, EqFilter filter)
        {
            Channels = channels;
            Filter = filter;
        }
    }

    /// <summary>
    /// Runs the samples of its source through each band in turn
    /// </summary>
    public class Equalizer
    {
        private readonly IWaveSource _source;

        /// <summary>
        /// Bands of the equaliser; none (flat) until set
        /// </summary>
        public EqFilterEntry[] SampleFilters = new EqFilterEntry[0];

        private Equalizer(IWaveSource source)
        {
            _source = source;
        }

        public static Equalizer Create10BandEqualizer(IWaveSource source)
        {
            return new Equalizer(source);
        }

        public IWaveSource ToWaveSource()
        {
            return new WaveSource(_source.WaveFormat, Read);
        }

        private short[] Read()
        {
            short[] input = _source.ReadSamples();
            var samples = new double[input.Length];
            for (int i = 0; i < input.Length; i++)
                samples[i] = input[i];

            foreach (EqFilterEntry entry in SampleFilters)
            {
                EqFilter f = entry.Filter;
                // Direct form I, with its last two inputs and outputs for each channel
                var x1 = new double[entry.Channels];
                var x2 = new double[entry.Channels];
                var y1 = new double[entry.Channels];
                var y2 = new double[entry.Channels];
                for (int i = 0; i < samples.Length; i++)
                {
                    int c = i % entry.Channels;
                    double x = samples[i];
                    double y = f.B0 * x + f.B1 * x1[c] + f.B2 * x2[c] - f.A1 * y1[c] - f.A2 * y2[c];
                    x2[c] = x1[c];
                    x1[c] = x;
                    y2[c] = y1[c];
                    y1[c] = y;
                    samples[i] = y;
                }
            }

            return WaveSource.ToPcm16(samples);
        }
    }
}
