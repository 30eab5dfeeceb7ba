// The motion blur client's names for classes that stand under other names.
global using ScaleQuality = Gardalor.IppScaleQuality;
global using UserSession = Gardalor.ClientServer.NetworkProtocolProvider;
