/// <summary>
/// Variant of QihanCamera whose only change is turning client keep-alive on instead of off.
/// </summary>
public class DefaultSubStream : QihanCamera
{
    public DefaultSubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        client.UseKeepAlive = true;
    }
}
