/*
 * Wraps a NetworkCalculator. LoadModel logs any exception and returns false, keeping the previous
 * calculator. Predict passes input straight through, so it needs a prior successful load.
 */
using Nsim.Calculator;
using System;

public class PlaceholderModel
{
}

internal class NeuralNetworkPredictor : INeuralNetwork
{
    private NetworkCalculator _calculator;

    public double[] Predict(double[] inData)
    {
        return _calculator.Calc(inData);
    }

    public bool LoadModel(string fileName)
    {
        try
        {
            _calculator = NetworkCalculator.LoadFromFile(fileName);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError("Нейросеть не загружена: " + ex.ToString());
            return false;
        }
        return true;
    }
}
