// Stands in for Encog's Equilateral: classes coded as the corners of a regular simplex.
namespace Encog.MathUtil
{
    using System;
    using Encog.ML.Data;

    /// <summary>
    /// Equilateral encoding: each of n classes is a corner of a regular simplex in n - 1
    /// dimensions, every corner at the same distance from the others.
    /// </summary>
    public class Equilateral
    {
        private readonly double[][] _matrix;

        /// <summary>
        /// Initializes a new instance of the Equilateral class.
        /// </summary>
        /// <param name="classCount">Class count, at least 2.</param>
        /// <param name="low">Lowest coded value.</param>
        /// <param name="high">Highest coded value.</param>
        public Equilateral(int classCount, double low, double high)
        {
            // Corners on the unit sphere around 0: -1 and 1 for two classes. The k-th corner
            // added is the unit vector of a new axis; the k corners before it are shifted by
            // -1/k along that axis and shrunk by sqrt(1 - 1/k²) on the others, which keeps them
            // on the sphere and every dot product at -1/k.
            _matrix = new double[classCount][];
            for (var i = 0; i < classCount; i++)
            {
                _matrix[i] = new double[classCount - 1];
            }

            _matrix[0][0] = -1;
            _matrix[1][0] = 1;
            for (var k = 2; k < classCount; k++)
            {
                var shrink = Math.Sqrt(1 - 1.0 / (k * k));
                for (var i = 0; i < k; i++)
                {
                    for (var j = 0; j < k - 1; j++)
                    {
                        _matrix[i][j] *= shrink;
                    }

                    _matrix[i][k - 1] = -1.0 / k;
                }

                _matrix[k][k - 1] = 1;
            }

            // From -1..1 to low..high.
            foreach (var row in _matrix)
            {
                for (var j = 0; j < row.Length; j++)
                {
                    row[j] = low + (row[j] + 1) / 2 * (high - low);
                }
            }
        }

        /// <summary>
        /// Gives the class whose corner is nearest to the values.
        /// </summary>
        /// <param name="data">Values, one per dimension.</param>
        /// <returns>Class.</returns>
        public int Decode(IMLData data)
        {
            var best = 0;
            var bestDistance = double.MaxValue;
            for (var c = 0; c < _matrix.Length; c++)
            {
                var distance = 0.0;
                for (var j = 0; j < _matrix[c].Length; j++)
                {
                    var d = data.Data[j] - _matrix[c][j];
                    distance += d * d;
                }

                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = c;
                }
            }

            return best;
        }
    }
}
