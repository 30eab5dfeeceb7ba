/*
 * Pairs a frame identifier with its metadata in one internal record.
 */
using Gardalor;
using Gardalor.Diagnostics;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.GraphicsMath;
using Gardalor.Log;

internal struct FrameRecord
{
    public FrameId frameId;
    internal FrameMetadata metadata;
}
