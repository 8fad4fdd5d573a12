// Stands in for Encog's BasicLayer: one layer of a feed-forward network.
namespace Encog.Neural.Networks.Layers
{
    using System;
    using Encog.Engine.Network.Activation;

    /// <summary>
    /// Layer of neurons.
    /// </summary>
    [Serializable]
    public class BasicLayer
    {
        /// <summary>
        /// The activation of the layer's neurons.
        /// </summary>
        internal readonly ActivationTANH Activation;

        /// <summary>
        /// Feeds a bias neuron to the next layer.
        /// </summary>
        internal readonly bool HasBias;

        /// <summary>
        /// The neuron count.
        /// </summary>
        internal readonly int NeuronCount;

        /// <summary>
        /// Initializes a new instance of the BasicLayer class.
        /// </summary>
        /// <param name="activation">Activation.</param>
        /// <param name="hasBias">Has a bias neuron.</param>
        /// <param name="neuronCount">Neuron count.</param>
        public BasicLayer(ActivationTANH activation, bool hasBias, int neuronCount)
        {
            Activation = activation;
            HasBias = hasBias;
            NeuronCount = neuronCount;
        }
    }
}
