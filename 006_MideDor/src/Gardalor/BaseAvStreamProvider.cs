// BaseAvStreamProvider, as the 006 RTSP drivers name their base (one SubStreamParameters, a path and a port hook), is
// 003's RtspFrameProvider; the drivers' hook names are its GetMediaPath/GetTcpPort.
global using BaseAvStreamProvider = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;
