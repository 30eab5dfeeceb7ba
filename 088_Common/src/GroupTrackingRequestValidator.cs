// The request validator of 088's search processors is the server's RequestValidator (081, registered by
// ConnectionModule): it checks the interactive search and the group tracking requests.
global using GroupTrackingRequestValidator = Gardalor.ClientServer.RequestValidator;
