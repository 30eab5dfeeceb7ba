// The server's context and event initiators as 078's storage processors name them, joined to the built classes doing
// that work: CameraStatisticsContextFactory = 014's ServerContext (DistributeCoreEvent, GetServerRealTimeCameraChannel),
// EventInitiatorFactory = 014's InitiatorProvider (GetInitiator of a system initiator type).
global using CameraStatisticsContextFactory = ServerContext;
global using EventInitiatorFactory = Gardalor.RealTimeFrameProviding.InitiatorProvider;
