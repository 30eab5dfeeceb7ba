// CgiCommandExecutor and CgiCommandExecutor2, as the 006 drivers name them (`new CgiCommandExecutor2(false)` held as a
// CgiCommandExecutor, `?? new CgiWebClient()` in its place), are 003's CgiWebClient.
global using CgiCommandExecutor = CgiWebClient;
global using CgiCommandExecutor2 = CgiWebClient;
