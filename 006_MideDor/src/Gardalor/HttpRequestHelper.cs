// HttpRequestHelper, as the 006 drivers name it (ExecuteGetRequest/ExecutePostRequest/ExecutePutRequest(client,
// connection parameters, path, ...)), is 003's HttpRequestExecutor.
global using HttpRequestHelper = HttpRequestExecutor;
