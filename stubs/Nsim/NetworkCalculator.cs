// Stands in for the Nsim neural network library (Nsim.Calculator.NetworkCalculator) that 107's NeuralNetworkPredictor loads a trained network from (tnn.np4 beside the server) and computes with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Nsim.Calculator
{
    /// <summary>
    /// A trained feed-forward network read from a text file: the first line gives the sizes of the layers (inputs first,
    /// outputs last), then each neuron of each layer after the inputs has one line, its bias followed by one weight per
    /// neuron of the layer before. Each neuron gives the logistic function of its weighted sum. Blank lines and lines
    /// starting with '#' are skipped.
    /// </summary>
    public class NetworkCalculator
    {
        private readonly int[] _layerSizes;

        // _weights[layer][neuron][0] is the bias, [1..] the weights of the previous layer's outputs.
        private readonly double[][][] _weights;

        private NetworkCalculator(int[] layerSizes, double[][][] weights)
        {
            _layerSizes = layerSizes;
            _weights = weights;
        }

        public static NetworkCalculator LoadFromFile(string fileName)
        {
            var lines = File.ReadAllLines(fileName)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#"))
                .ToList();
            if (lines.Count == 0)
                throw new InvalidDataException("The network file is empty: " + fileName);

            var sizes = ParseNumbers(lines[0]).Select(v => (int)v).ToArray();
            if (sizes.Length < 2 || sizes.Any(s => s <= 0))
                throw new InvalidDataException("The network file does not give two or more layer sizes: " + fileName);

            var weights = new double[sizes.Length - 1][][];
            var line = 1;
            for (var layer = 1; layer < sizes.Length; layer++)
            {
                weights[layer - 1] = new double[sizes[layer]][];
                for (var neuron = 0; neuron < sizes[layer]; neuron++, line++)
                {
                    if (line >= lines.Count)
                        throw new InvalidDataException("The network file ends before its last neuron: " + fileName);
                    var values = ParseNumbers(lines[line]);
                    if (values.Length != sizes[layer - 1] + 1)
                        throw new InvalidDataException(string.Format(
                            "Line {0} of the network file holds {1} numbers, {2} expected: {3}", line + 1, values.Length,
                            sizes[layer - 1] + 1, fileName));
                    weights[layer - 1][neuron] = values;
                }
            }
            return new NetworkCalculator(sizes, weights);
        }

        public double[] Calc(double[] inData)
        {
            if (inData == null)
                throw new ArgumentNullException("inData");
            if (inData.Length != _layerSizes[0])
                throw new ArgumentException(string.Format("The network takes {0} inputs, {1} given", _layerSizes[0],
                    inData.Length), "inData");

            var values = inData;
            foreach (var layer in _weights)
            {
                var next = new double[layer.Length];
                for (var neuron = 0; neuron < layer.Length; neuron++)
                {
                    var w = layer[neuron];
                    var sum = w[0];
                    for (var i = 0; i < values.Length; i++)
                        sum += w[i + 1] * values[i];
                    next[neuron] = 1.0 / (1.0 + Math.Exp(-sum));
                }
                values = next;
            }
            return values;
        }

        private static double[] ParseNumbers(string line)
        {
            var parts = line.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
            var values = new List<double>(parts.Length);
            foreach (var part in parts)
                values.Add(double.Parse(part, NumberStyles.Float, CultureInfo.InvariantCulture));
            return values.ToArray();
        }
    }
}
