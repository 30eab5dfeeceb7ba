// The shared stream helpers as the camera drivers name them, joined to the built classes that do that work:
// FrameStartCodes = 003's FrameStartMarkers (GetFrameStartBytes), ClientInfo = 003's UrlQueryBuilder (the user agent,
// query strings, the no-proxy setting), ByteArrayJoiner = 003's ByteArrayExtensions (joining byte arrays),
// SocketFactory = 003's TcpClientFactory (the drivers' TCP clients). The drivers' other names for the same members
// are added to those classes.
global using FrameStartCodes = FrameStartMarkers;
global using ClientInfo = UrlQueryBuilder;
global using ByteArrayJoiner = ByteArrayExtensions;
global using SocketFactory = TcpClientFactory;
