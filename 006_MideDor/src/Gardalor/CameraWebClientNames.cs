// CameraWebClient, the HTTP client 30 out 006 files make (new CameraWebClient() or (false): throw on
// errors or not) and hand to HttpRequester/HttpHelper2 or call for the response text, is 003's CgiWebClient (the same two
// constructors, the same use), as ModbusTcpCommunicationHelper.cs aliased it in its own file.
global using CameraWebClient = CgiWebClient;
