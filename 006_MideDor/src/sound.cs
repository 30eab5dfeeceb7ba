/*
 * Declares the contract for sound frame sinks, a producer interface that adds a source name, two
 * buffer delegate types and a packed binary frame header.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.Frames.Sound;

/// <summary>
/// Common interface for sound receiving and playing.
/// </summary>
internal interface ISoundFrameSink {
	void Start();
	void Stop();
	void Pause();
	void Resume();
	void Flush();
	void Reset();
	void Close();

	void PushFrame( RawSoundFrame frame);
}


/// <summary>
/// Because the counter is passed by ref, the handler can change the caller's value.
/// </summary>
public delegate void BufferCallback( byte[] buff, Guid gd, ref long numb );
public delegate void BufferHandler( byte[] buff, Guid gd, ref long numb );
internal interface IProducerInfo : IProducerBase {
    String SourceName { get; }
}

/// <summary>
/// Pack = 1 removes padding, so fields sit back to back in declaration order and the struct takes
/// exactly 56 bytes.
/// </summary>
[StructLayout( LayoutKind.Sequential, Pack = 1 )]
public struct FrameHeader2 {
	public Byte Marker;
	public Byte Kind;
	public Byte Level;
	public Byte Status;
	public Int32 Offset;
	public Int32 Length;
	public UInt32 Timestamp;
	public Byte Mode;
	public Byte Channels;
	public UInt16 SampleRate;
	public Int32 Width;
	public Int32 Height;
	public UInt64 StartTime;
	public UInt64 EndTime;
	public Int32 Count;
	public Int32 BlockSize;
	public Int32 Total;
}
