using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;

// The SelfExt dynamic streaming channels and the archive list on them (LtvCameraPlugin's NVR-M series); the
// left-out LTV_CameraService.cs's cloud archive stream, which needs ArchiveReadLoopBase, is not built. Their
// ApiRoot = the ISAPI provider's GetHttpBaseAddress ("/ISAPI").
/// <summary>
/// Stream provider over the SelfExt dynamic streaming and video input endpoints, used for the cloud
/// archive.
/// </summary>
internal class DynamicStreamingSubStream : IsapiBaseProvider
{
    public DynamicStreamingSubStream(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor = null) : base(conParams, cgiCommandExecutor)
    {
    }

    protected override string StreamingChannelsUrl => $"{GetHttpBaseAddress}/Custom/SelfExt/ContentMgmt/DynStreaming/channels";
    protected override string VideoInputsUrl => $"{GetHttpBaseAddress}/Custom/SelfExt/ContentMgmt/DynVideo/inputs";
    protected override string StreamingChannelElement => "dynStreamingChannel";
    protected override string VideoInputChannelElement => "DynVideoInputChannel";
}

internal class DynamicArchiveFragmentProvider : ArchiveProviderBase
{
    private readonly PsiaDeviceClient _deviceClient;
    private readonly DynamicStreamingSubStream _streamingProvider;

    public DynamicArchiveFragmentProvider(ConnectionParameters conParams) : base(conParams)
    {
        _deviceClient = new PsiaDeviceClient(ConParams, null);
        _streamingProvider = new DynamicStreamingSubStream(ConParams, null);
    }

    /// <summary>
    /// Searches fragments on the dynamic streaming channel's archive track within the given time
    /// range.
    /// </summary>
    public override List<ArchiveFragment> GetArchiveFragments(DateTime fromTime, DateTime toTime)
    {
        var cloudStorage = _streamingProvider.GetArchiveTrack();
        var cloudArchiveChunks = _deviceClient.SearchArchiveFragments(cloudStorage, fromTime, toTime, null);

        return new List<ArchiveFragment>(cloudArchiveChunks);
    }
}
