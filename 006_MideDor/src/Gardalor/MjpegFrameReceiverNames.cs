// HttpMjpegFrameProvider, the MJPEG stream TrendNetPlugin.cs registers, is MjpegFrameReceiver under another name: the
// same /mjpeg.cgi request on port 80 where the address names none, the same client, multipart parser and frame assembly;
// HttpMjpegFrameProvider.cs stays out as its repeat (README).
global using HttpMjpegFrameProvider = MjpegFrameReceiver;
