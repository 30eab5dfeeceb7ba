// The processor of the server's static files that SilverlightRequestProcessor registers "silverlight" to: the built
// WebRequestProcessor (the web client's files under Web/).
global using StaticFileRequestProcessor = WebRequestProcessor;
