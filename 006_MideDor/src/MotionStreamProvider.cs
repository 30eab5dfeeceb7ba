/*
 * Turns an HTTP motion-monitor stream into motion start and stop events. PrepareStream builds the
 * request address from the configured host and port, using port 80 when none is given, and clears
 * the motion state. ReadLoop then reads chunks forever from the connected socket and passes each
 * one to CoreProcessChunk. A chunk whose first byte is 72 reports motion over the whole frame. The
 * first later chunk with any other first byte reports one stop.
 */
using System.Windows;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;

public class MotionStreamProvider : FrameProviderBase
{
	private bool isMotionDetect;

	/// <summary>
	/// A unit rectangle covering the full frame, sent with every detection.
	/// </summary>
	private Rect[] motionDetectStub = new Rect[]
	{
		new Rect(0.0, 0.0, 1.0, 1.0)
	};

	public MotionStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool PrepareStream()
	{
		IP = AddressResolver.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		Port = int.Parse(AddressResolver.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		Request = "/cgi-bin/control.cgi?msubmenu=motion&action=monitor";
		address = string.Format("http://{0}:{1}{2}", IP, Port, Request);
		isMotionDetect = false;
		return base.PrepareStream();
	}

	protected override void ReadLoop()
	{
		ChunkReader stream = ComponentFactory.Create<ChunkReader>(this.conSocket);
		while (true)
		{
			ByteDataChunk chunk = stream.ReadChunk();
			this.CoreProcessChunk(chunk);
		}
	}

	protected override IReaderParameters CreateParser()
	{
		byte[] valueToFind = new byte[]
		{
			109,
			111,
			116,
			105,
			111,
			110,
			58
		};
		byte[] valueToFind2 = new byte[]
		{
			13,
			10
		};
		return new MarkerResponseParser(this.socketSegment, valueToFind, valueToFind2, default(IncomingBorder));
	}

	private void CoreProcessChunk(ByteDataChunk chunk)
	{
		if (chunk[0] == 72)
		{
			this.isMotionDetect = true;
			base.OnMotionDetect(this.motionDetectStub);
			return;
		}
		// This flag makes sure a stop is raised only once after each run of detections.
		if (this.isMotionDetect)
		{
			this.isMotionDetect = false;
			base.OnMotionStop();
		}
	}
}
