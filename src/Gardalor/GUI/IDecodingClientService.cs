using System;

namespace Gardalor.GUI
{
    /// <summary>
    /// The client's decoding service (051's AppConstructor, 101's bridge): it gives the colour estimators the video
    /// viewers are made with and its tools interface (the bridge's video viewers are set up with it), and is disposed
    /// when the program ends.
    /// </summary>
    public interface IDecodingClientService : IDisposable
    {
        IColorEstimatorFactory GetColorEstimatorFactory();

        IApp GetToolsInterface();
    }
}
