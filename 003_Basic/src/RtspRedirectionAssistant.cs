/*
 * ChannelRequest carries a request type and an optional channel, and lets one thread block until
 * another marks the request done, waiting at most 15 seconds. ChannelInfo bundles a channel index
 * with its connection, sub-stream and optional archive parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Threading;
using Gardalor.Device.StreamsActualizing;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Service.Manager;
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Log;
using Macroscop;

internal class ChannelRequest
{
    public ChannelRequestType ChannelRequestType { get; private set; }
    public bool RequestResult { get; private set; }
    public ChannelInfo Channel { get; set; }

    private readonly ManualResetEvent _manualResetEvent = new ManualResetEvent(false);

    public ChannelRequest(ChannelRequestType channelRequestType, ChannelInfo channel = null)
    {
        ChannelRequestType = channelRequestType;
        Channel = channel;
    }

    /// <summary>
    /// RequestResult becomes false if SetRequestExecuted is not called within 15000 ms. The event
    /// is never reset, so any wait after it has been set returns true at once.
    /// </summary>
    public void WaitRequestExecution()
    {
        RequestResult = this._manualResetEvent.WaitOne(15000);
    }

    /// <summary>
    /// Releases the current wait and every later one.
    /// </summary>
    public void SetRequestExecuted()
    {
        this._manualResetEvent.Set();
    }
}

public class ChannelInfo
{
    public int Index { get; private set; }

    public Gardalor.RealTimeFrameProviding.ConnectionParameters ConnectionParameters { get; private set; }
    public SubStreamParameters SubStreamParameters { get; private set; }
    public ArchiveSubStreamParameters ArchiveSubStreamParameters { get; private set; }

    public ChannelInfo(int index, Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters,
        SubStreamParameters subStreamParameters, ArchiveSubStreamParameters archiveSubStreamParameters = null)
    {
        Index = index;
        ConnectionParameters = connectionParameters;
        SubStreamParameters = subStreamParameters;
        ArchiveSubStreamParameters = archiveSubStreamParameters;
    }

    /// <summary>
    /// Only the index is set; the parameter properties stay null.
    /// </summary>
    protected ChannelInfo(int index)
    {
        Index = index;
    }
}
