/*
 * Holds one RTP frame as a frame type plus its own reference to a list of packets. Packets and
 * CopyFrame throw once the frame is disposed. CreateReferencedCopy satisfies IReferencedData by
 * building a new frame over the same packets.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Rtsp.MediaSources;

internal class RtpFrameData : IDisposable, IReferencedData
{
	public readonly RtpFrameTypes FrameType;

	private readonly ReferencedList<RtpPacket> packets;

	private volatile bool disposed;

	public ReferencedList<RtpPacket> Packets
	{
		get
		{
			if (disposed)
			{
				// Packets are refused after disposal because the list has been released.
				throw new ObjectDisposedException("Rtsp gjyioiwwr");
			}
			return packets;
		}
	}

	public RtpFrameData(RtpFrameTypes rtpFrameType, ReferencedList<RtpPacket> rtpPackets)
	{
		if (rtpPackets == null)
		{
			throw new ArgumentNullException("rtpPackets");
		}
		FrameType = rtpFrameType;
		// The frame keeps its own copy reference, so the caller still owns and disposes the list
		// it passed in.
		packets = rtpPackets.CreateReferencedListCopy();
	}

	public void Dispose()
	{
		if (disposed)
		{
			return;
		}
		try
		{
			packets.Dispose();
			disposed = true;
		}
		catch (Exception ex)
		{
			ErrorLogger.Log(ex, "Rtsp Disposed dfg,dgflfdlg");
		}
	}

	public IReferencedData CreateReferencedCopy()
	{
		return CopyFrame();
	}

	public RtpFrameData CopyFrame()
	{
		if (disposed)
		{
			throw new ObjectDisposedException("Rtsp gfdmfdmlaadl");
		}
		// The new frame takes its own list copy through the constructor, so each copy is disposed
		// independently.
		return new RtpFrameData(FrameType, packets);
	}

	public bool IsNotG711U => FrameType != RtpFrameTypes.G711U;

	/// <summary>
	/// The zero frame type, which H264TrackDescription also accepts, reports true here.
	/// </summary>
	public bool IsNotH264 => FrameType != RtpFrameTypes.H264P;
}
