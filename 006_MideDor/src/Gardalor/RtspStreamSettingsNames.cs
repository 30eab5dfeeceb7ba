// The RTSP stream settings that 006's RTSP sessions and archive streams take
// with a TCP client factory (StreamRequest: RtspArchiveClient, KenoRtspConnection, OnvifBackchannelConnection,
// RtspPlayRequest2, the CreateFragmentSource hooks; FrameSink: ArchiveRtspSession, MelnonexRtspPlayRequest,
// RtspPlayClient, OnvifBackchannelRtspClient, the CreateRtspParameters hooks) are 003's RtspStreamSettings, as they are
// joined in place in ConceptArchiveStream.cs. BaseFrameProvider2 (one SubStreamParameters, a path and a port
// hook under each file's own names) is 003's RtspFrameProvider, as BaseAvStreamProvider is; each file's hook names are
// renamed in it as it comes in (GetMediaPath/GetTcpPort).
global using StreamRequest = RtspStreamSettings;
global using FrameSink = RtspStreamSettings;
global using BaseFrameProvider2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;
