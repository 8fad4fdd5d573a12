/*
 * Wraps an Encog feed-forward network used to classify an input vector into one of several
 * classes. The network is either loaded from a serialized file or built fresh with three tanh
 * layers. Compute runs the network and decodes its output with equilateral decoding to get a class
 * index. NormalizeCurvatures turns a semicolon-separated list of curvature values into a
 * fixed-length input vector for Compute. Its first element encodes how many values there were, and
 * the rest are a square-root-scaled resampling of the values.
 */
using Encog.ML;
using Encog.ML.Data;
using Encog.ML.Data.Basic;
using Encog.Neural.Networks;
using Encog.Neural.Networks.Layers;
using Encog.Engine.Network.Activation;
using Encog.Util;
using Encog.MathUtil;

namespace Codriver
{
  public class NeuralNetwork
  {
    public BasicNetwork Network;
    private readonly int _inputNumber;
    private readonly int _outputNumber;
    private int _middleNumber;
    private DataDirectory _directory = new DataDirectory();
    private static double middleCurvature = 300;

    /// <summary>
    /// An empty file name falls back to profileNeuralNetwork.ser under the codriver root. The input
    /// and output counts come from the loaded network.
    /// </summary>
    public NeuralNetwork(string fileName)
    {
      if (fileName != "")
        Network = (BasicNetwork)SerializeObject.Load(fileName);
      else
        Network = (BasicNetwork)SerializeObject.Load(_directory.GetCodriverRoot() + "profileNeuralNetwork.ser");

      _outputNumber = Network.OutputCount;
      _inputNumber = Network.InputCount;
    }

    public NeuralNetwork(int inputNumber, int outputNumber, int hiddenNumber)
    {
      _inputNumber = inputNumber;
      _outputNumber = outputNumber;
      _middleNumber = hiddenNumber;

      Network = new BasicNetwork();
      // The input and hidden layers get a bias neuron and the output layer does not.
      // FinalizeStructure must run before Reset randomizes the weights.
      Network.AddLayer(new BasicLayer(new ActivationTANH(), true, inputNumber));
      Network.AddLayer(new BasicLayer(new ActivationTANH(), true, hiddenNumber));
      Network.AddLayer(new BasicLayer(new ActivationTANH(), false, outputNumber));
      Network.Structure.FinalizeStructure();
      Network.Reset();
    }

    public int Compute(double[] input)
    {
      IMLData data = new BasicMLData(input, true);
      IMLData output = Network.Compute(data);
      // Equilateral encoding represents N classes with N-1 outputs, so the network's output count
      // plus one is the number of classes.
      Equilateral equilateral = new Equilateral(_outputNumber + 1, -1, 1);
      int choice = equilateral.Decode(output);
      return choice;
    }

    public void Close()
    {
      // This shuts down the whole Encog framework, not just this one network.
      Encog.EncogFramework.Instance.Shutdown();
    }

    public static double[] NormalizeCurvatures(string inputString, int inputNumber)
    {
      double[] inputs = new double[inputNumber];
      string[] allValues = inputString.Split(';');
      double[] values = new double[allValues.Length];

      double count = 0;
      double sum = 0;
      double max = 0;

      //transform from string to double and calculate overall average
      for (int i = 0; i < allValues.Length; i++)
      {
        values[i] = System.Convert.ToDouble(allValues[i]);
        sum += values[i];
        count++;
        max = System.Math.Max(values[i], max);
      }

      sum = sum / count;

      
      // This records the number of values. For example, 24 values with inputNumber 10 gives
      // (20/10)-1 = 1.
      double minusOne = ((count - 4) / inputNumber) - 1;
      inputs[0] = minusOne;

      double[] valuesTrunc = new double[values.Length];

      for (int i = 0; i < allValues.Length; i++)
      {
        // The square root scales each value so that a curvature of 300 maps to 1 and a curvature
        // of 75 maps to 0.5.
        valuesTrunc[i] = System.Math.Sqrt(values[i] / middleCurvature);
      }

      int length = values.Length;
      // For example, 24 values and inputNumber 10 give a step of 2.667. At a=4 the position is
      // 10.667, so the result lies between indices 10 and 11 with a weight of 0.667. The upper
      // index is clamped to the last value.
      double step = (length) / System.Convert.ToDouble(inputNumber - 1);

      for (int a = 0; a < inputNumber - 1; a++)
      {
        int floorIndex = (int)System.Math.Floor(a * step);
        int ceilIndex = floorIndex + 1;
        if (ceilIndex > valuesTrunc.Length - 1)
          ceilIndex = floorIndex;
        double floorInterpol = valuesTrunc[floorIndex];
        double ceilInterpol = valuesTrunc[ceilIndex];
        inputs[a + 1] = floorInterpol + ((ceilInterpol - floorInterpol) * ((a * step) - floorIndex));
      }
      return inputs;
    }
  }
}
