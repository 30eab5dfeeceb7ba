/*
 * Provides a frame reader for sources whose data is not read: every GetFrameBytes call returns
 * null without touching the stream.
 */
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.IO;
using MacroscopSDK;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;

public class NullFrameReader : RtpFrameBuffer2
{
	public NullFrameReader(Stream input)
	: base(input)
	{
	}
	
	public override byte[] GetFrameBytes()
	{
		// We dont need read any data!
		return null;
	}
}
