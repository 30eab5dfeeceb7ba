// Part names28c: CameraWebClient, the HTTP client 30 out 006 files make (new CameraWebClient() or (false): throw on
// errors or not) and hand to HttpRequester/HttpHelper2 or call for the response text, is 003's CgiWebClient (the same two
// constructors, the same use), as ModbusTcpCommunicationHelper.cs aliased it in its own file.
global using CameraWebClient = CgiWebClient;
// DeviceEndpoints, the ONVIF service addresses the out OnvifStreamSourceBase.cs makes (new DeviceEndpoints(host, port)
// { DevicePath }, then MediaPath/PtzPath/ImagingPath/EventsPath set from the capabilities, the clients made on its
// addresses) is MideDor.DevCon.OnvifEndpoints, as the built OnvifCameraBase makes it (its XxxEndpoint properties are the
// files' OnvifXxxAddress).
global using DeviceEndpoints = MideDor.DevCon.OnvifEndpoints;
