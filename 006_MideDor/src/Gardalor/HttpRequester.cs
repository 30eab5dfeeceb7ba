// HttpRequester, as the 006 drivers name it (`new HttpRequester()`/`(false)`, handed to the request executor), is
// 003's CgiWebClient: the same two constructors, the client a CGI request runs on.
global using HttpRequester = CgiWebClient;
