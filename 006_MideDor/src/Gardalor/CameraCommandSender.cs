// CameraCommandSender, as the 006 drivers name it (ExecuteGetRequest/ExecutePostRequest(client, connection parameters,
// path, ...)), is 003's HttpRequestExecutor: the same static calls on a CgiWebClient.
global using CameraCommandSender = HttpRequestExecutor;
