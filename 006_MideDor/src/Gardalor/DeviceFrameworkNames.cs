// The device framework's names as the 006 drivers use them, joined to the built classes that do that work:
// ArchiveProviderBase = 003's ArchiveFragmentProvider (a camera's archive fragment list on its connection parameters),
// FrameDispatcher = 003's LegacyFrameProvider (a CameraStreamBase with a session id, a stream id and the static frame
// stamp), HttpResponseReader = 003's CgiWebClient (the client a CGI request runs on), CgiRequestExecutor = 003's
// HttpRequestExecutor (the same ExecuteGetRequest on that client).
global using ArchiveProviderBase = ArchiveFragmentProvider;
global using FrameDispatcher = LegacyFrameProvider;
global using HttpResponseReader = CgiWebClient;
global using CgiRequestExecutor = HttpRequestExecutor;
