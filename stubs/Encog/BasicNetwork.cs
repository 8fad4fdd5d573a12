// Stands in for Encog's BasicNetwork and NeuralStructure: a feed-forward network of layers.
namespace Encog.Neural.Networks
{
    using System;
    using System.Collections.Generic;
    using Encog.ML;
    using Encog.ML.Data;
    using Encog.ML.Data.Basic;
    using Encog.Neural.Networks.Layers;

    /// <summary>
    /// Feed-forward network. The first layer takes the input as it is; each next layer applies its
    /// activation to the weighted sum of the layer before, plus that layer's bias when it has one.
    /// </summary>
    [Serializable]
    public class BasicNetwork : IMLRegression
    {
        /// <summary>
        /// The layers, input first.
        /// </summary>
        internal readonly List<BasicLayer> Layers = new List<BasicLayer>();

        /// <summary>
        /// Weights between layer i and i + 1, row by row for each neuron of layer i + 1: one
        /// weight for each neuron of layer i, then the bias weight when layer i has a bias.
        /// </summary>
        internal double[][] Weights;

        private readonly NeuralStructure _structure;

        /// <summary>
        /// Initializes a new instance of the BasicNetwork class.
        /// </summary>
        public BasicNetwork()
        {
            _structure = new NeuralStructure(this);
        }

        /// <summary>
        /// The structure.
        /// </summary>
        public NeuralStructure Structure
        {
            get { return _structure; }
        }

        /// <summary>
        /// The input count.
        /// </summary>
        public int InputCount
        {
            get { return Layers[0].NeuronCount; }
        }

        /// <summary>
        /// The output count.
        /// </summary>
        public int OutputCount
        {
            get { return Layers[Layers.Count - 1].NeuronCount; }
        }

        /// <summary>
        /// Adds a layer after the last one.
        /// </summary>
        /// <param name="layer">Layer.</param>
        public void AddLayer(BasicLayer layer)
        {
            Layers.Add(layer);
        }

        /// <summary>
        /// Sets every weight to a random value between -1 and 1.
        /// </summary>
        public void Reset()
        {
            var random = new Random();
            foreach (var weights in Weights)
            {
                for (var i = 0; i < weights.Length; i++)
                {
                    weights[i] = random.NextDouble() * 2 - 1;
                }
            }
        }

        /// <summary>
        /// Computes the output for an input.
        /// </summary>
        /// <param name="input">Input.</param>
        /// <returns>Output.</returns>
        public IMLData Compute(IMLData input)
        {
            var values = input.Data;
            for (var l = 0; l < Weights.Length; l++)
            {
                var from = Layers[l];
                var to = Layers[l + 1];
                var width = from.NeuronCount + (from.HasBias ? 1 : 0);
                var sums = new double[to.NeuronCount];
                for (var j = 0; j < to.NeuronCount; j++)
                {
                    var sum = 0.0;
                    for (var i = 0; i < from.NeuronCount; i++)
                    {
                        sum += Weights[l][j * width + i] * values[i];
                    }

                    if (from.HasBias)
                    {
                        sum += Weights[l][j * width + from.NeuronCount];
                    }

                    sums[j] = sum;
                }

                to.Activation.ActivationFunction(sums);
                values = sums;
            }

            return new BasicMLData(values, false);
        }
    }

    /// <summary>
    /// Structure of a network.
    /// </summary>
    [Serializable]
    public class NeuralStructure
    {
        private readonly BasicNetwork _network;

        /// <summary>
        /// Initializes a new instance of the NeuralStructure class.
        /// </summary>
        /// <param name="network">Network.</param>
        internal NeuralStructure(BasicNetwork network)
        {
            _network = network;
        }

        /// <summary>
        /// Makes the weight arrays for the layers added so far.
        /// </summary>
        public void FinalizeStructure()
        {
            var layers = _network.Layers;
            _network.Weights = new double[layers.Count - 1][];
            for (var l = 0; l < layers.Count - 1; l++)
            {
                _network.Weights[l] = new double[(layers[l].NeuronCount + (layers[l].HasBias ? 1 : 0)) * layers[l + 1].NeuronCount];
            }
        }
    }
}
