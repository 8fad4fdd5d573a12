// Stands in for Encog's ActivationTANH: the hyperbolic tangent activation of a layer.
namespace Encog.Engine.Network.Activation
{
    using System;

    /// <summary>
    /// Hyperbolic tangent activation.
    /// </summary>
    [Serializable]
    public class ActivationTANH
    {
        /// <summary>
        /// Applies the activation to each value.
        /// </summary>
        /// <param name="values">Values, changed in place.</param>
        internal void ActivationFunction(double[] values)
        {
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = Math.Tanh(values[i]);
            }
        }
    }
}
