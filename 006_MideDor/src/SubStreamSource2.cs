/*
 * Reuses its base camera class unchanged, only passing both parameter objects through.
 */
using Gardalor.RealTimeFrameProviding;

public class SubStreamSource2 : PinetronCamera
{
    public SubStreamSource2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
}
