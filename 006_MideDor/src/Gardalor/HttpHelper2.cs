// HttpHelper2, as 22 of 006's drivers name the helper whose ExecuteGetRequest/ExecutePostRequest(executor, connection,
// query) send one CGI request to the camera, is 003's built HttpRequestExecutor.
global using HttpHelper2 = HttpRequestExecutor;
