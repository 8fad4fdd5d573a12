// Stands in for CSCore's DMO compressor effect.
using System;

namespace CSCore.Streams.Effects
{
    /// <summary>
    /// Static compressor: above the threshold the level rises 1 dB for every Ratio dB of input,
    /// then Gain dB is added to every sample
    /// </summary>
    public class DmoCompressorEffect : IWaveSource
    {
        private const double ThresholdDb = -20;
        private readonly IWaveSource _source;

        public float Gain;
        public float Ratio = 1;

        public DmoCompressorEffect(IWaveSource source)
        {
            _source = source;
        }

        public WaveFormat WaveFormat
        {
            get { return _source.WaveFormat; }
        }

        public short[] ReadSamples()
        {
            short[] input = _source.ReadSamples();
            var samples = new double[input.Length];
            double gain = Math.Pow(10, Gain / 20.0);
            for (int i = 0; i < input.Length; i++)
            {
                double levelDb = 20 * Math.Log10(Math.Abs(input[i]) / 32768.0);
                if (levelDb > ThresholdDb)
                    levelDb = ThresholdDb + (levelDb - ThresholdDb) / Ratio;
                samples[i] = Math.Sign(input[i]) * 32768.0 * Math.Pow(10, levelDb / 20) * gain;
            }
            return WaveSource.ToPcm16(samples);
        }
    }
}
