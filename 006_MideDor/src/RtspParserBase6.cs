/*
 * Declares the fields that RTSP response parsing fills: payload types, track ids, session id and
 * timeout, interleaved channels and port ranges for a primary and a secondary stream, and audio
 * decoder setup. Subclasses implement the three parse methods, each returning whether the response
 * held what it needs.
 */
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Microsoft.CSharp;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Schema;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.ComponentModel;

public abstract class RtspParserBase6
{
	public string PrimaryInterleavedStart;
	public string PrimaryInterleavedEnd;
	public int PrimaryClientPortStart;
	public int PrimaryClientPortEnd;
	public int PrimaryServerPortStart;
	public int PrimaryServerPortEnd;
	public int SecondaryClientPortStart;
	public int SecondaryClientPortEnd;
	public int SecondaryServerPortStart;
	public int SecondaryServerPortEnd;
	public string VideoTrackId;
	public string AudioTrackId;
	public string SecondaryInterleavedStart;
	public string SecondaryInterleavedEnd;
	public string SessionId;
	public byte[] AudioDecoderConfig;
	public string Description;
	public RtspStreamType RequestedStreamType;
	public RtspStreamType StreamType;
	public int SessionTimeout;
	public bool IsSessionActive;
	public int PendingByteCount;
	/// <summary>
	/// 96 and 97 remain in place until ParseSdp reads payload numbers from the description.
	/// </summary>
	public int VideoPayloadType = 96;
	public int AudioPayloadType = 97;
	public int DefaultTrackCount = 1;
	public abstract bool ParseSdp(string response, bool flag);
	public abstract bool ParseSessionHeaders(string response, bool flag);
	public abstract bool ParseTransportPorts(string response, bool flag);
}
