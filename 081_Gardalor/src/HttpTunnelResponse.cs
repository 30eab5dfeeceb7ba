// ReSharper disable once CheckNamespace
class HttpTunnelResponse : Response
{
	public override string Serialize()
	{
		// A fixed HTTP header block with no body, ending in the blank line.
		return string.Format("HTTP/1.0 200 OK{0}Content-Type: {1}{0}{0}", NalUnitSplitter.LineBreak, "application/x-rtsp-tunnelled");
	}
}
