// Stands in for Encog's IMLRegression: a method that computes an output from an input.
namespace Encog.ML
{
    using Encog.ML.Data;

    /// <summary>
    /// Method computing an output from an input.
    /// </summary>
    public interface IMLRegression
    {
        /// <summary>
        /// The input count.
        /// </summary>
        int InputCount { get; }

        /// <summary>
        /// The output count.
        /// </summary>
        int OutputCount { get; }

        /// <summary>
        /// Computes the output for an input.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <returns>Output.</returns>
        IMLData Compute(IMLData input);
    }
}
