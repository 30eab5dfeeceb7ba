/// <summary>
/// A trained neural network (NeuralNetworkPredictor, the neuro tracking's filter): loaded from its file, then it gives
/// its outputs for one input vector (NeuroTrackingSearchWorker keeps a found object when the first output is 0.5 or more).
/// </summary>
public interface INeuralNetwork
{
    bool LoadModel(string fileName);

    double[] Predict(double[] inData);
}
