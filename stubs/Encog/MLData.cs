// Stands in for Encog's IMLData and BasicMLData: a vector of doubles fed to or read from a network.
namespace Encog.ML.Data
{
    /// <summary>
    /// Data vector.
    /// </summary>
    public interface IMLData
    {
        /// <summary>
        /// The values.
        /// </summary>
        double[] Data { get; }
    }
}

namespace Encog.ML.Data.Basic
{
    /// <summary>
    /// Data vector held in an array.
    /// </summary>
    public class BasicMLData : IMLData
    {
        private readonly double[] _data;

        /// <summary>
        /// Initializes a new instance of the BasicMLData class.
        /// </summary>
        /// <param name="data">Values.</param>
        /// <param name="copy">Copy the values rather than keep the array.</param>
        public BasicMLData(double[] data, bool copy)
        {
            _data = copy ? (double[])data.Clone() : data;
        }

        /// <summary>
        /// The values.
        /// </summary>
        public double[] Data
        {
            get { return _data; }
        }
    }
}
