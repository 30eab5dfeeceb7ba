// CgiRequest2, as the 006 drivers name it (`new CgiRequest2(connection parameters, path)`, SetAuthenticationType, handed to
// WebRequestFactory.CreateWebRequest), is 003's RequestSettings.
global using CgiRequest2 = RequestSettings;
