/*
 * Live stream that reacts to a resolution change by calling the base input-signal-level handler
 * with the stream number lowered by one.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

class AdjustedIndexStream : OnvifLiveStream
{
    public AdjustedIndexStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {}

    #region Методы и свойства для работы со стримингами

    protected override void OnResolutionChanged(int streamNum, int streamType)
    {
        base.OnInputSignalLevelChanged(streamNum - 1, streamType);
    }

    #endregion
}
