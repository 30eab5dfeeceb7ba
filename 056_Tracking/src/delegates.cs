using Gardalor.Analysis.TrackerNS;

/// <summary>
/// Делегат обработчика распознанных данных
/// </summary>
public delegate void RecogResultHandler(RecogResult res);

/// <summary>
/// Handler that receives a channel index.
/// </summary>
public delegate void ChannelIndexHandler(int channelIndex);
