// The RTSP stream settings that 006's RTSP sessions and archive streams take with a TCP client factory (StreamRequest:
// RtspArchiveClient, KenoRtspConnection, OnvifBackchannelConnection, RtspPlayRequest2, the CreateFragmentSource hooks;
// FrameSink: ArchiveRtspSession, MelnonexRtspPlayRequest, RtspPlayClient, OnvifBackchannelRtspClient, the
// CreateRtspParameters hooks) are 003's RtspStreamSettings, which ConceptArchiveStream.cs names directly.
// BaseFrameProvider2 (one SubStreamParameters, a path and a port hook) is 003's RtspFrameProvider, as BaseAvStreamProvider
// is; each file's hooks are its GetMediaPath/GetTcpPort.
global using StreamRequest = RtspStreamSettings;
global using FrameSink = RtspStreamSettings;
global using BaseFrameProvider2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;
