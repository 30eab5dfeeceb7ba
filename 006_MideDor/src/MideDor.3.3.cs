public class PacketHeader3 {
public readonly int Signature;
public readonly int Reserved;
//0h 1h 2h 3h
public readonly int BlockSize;
//30h blockSize
public readonly byte ChannelIndex;
//2Ch
public readonly int TotalSize;
//30h 31h blockSize; + blockStart
public readonly byte FrameKind;
//28h

public
PacketHeader3(
				byte[] b,
				int c,
				int e)
{
// b needs at least c + 51 bytes; a top byte of 0x80 or more makes this negative.
Signature = // 0h 1h 2h 3h
				b[c + 0] +
		    (b[c + 1] << 8) +
		    (b[c + 2] << 16) +
		    (b[c + 3] << 24);
Reserved = // 4h 5h 6h 7h
				b[c + 4] +
		   (b[c + 5] << 8) +
		   (b[c + 6] << 16) +
		   (b[c + 7] << 24);
// Big-endian over three bytes, unlike the little-endian fields above, so it ranges 0 to 16777215.
BlockSize =
				(b[c + 48] << 16) +
		   (b[c + 49] << 8) +
			 b[c + 50];

ChannelIndex =
				b[c + 44];
// Payload plus fixed header, e.g. BlockSize 1000 gives 1070.
TotalSize =
				BlockSize + HeaderLength;
FrameKind = b[c + 40];
}

public static readonly
int HeaderLength = 70;
public static readonly
int StatusMask = 511;
public static readonly
byte[] SyncPrefix = new byte[] {0xff, 0x01, 0, 0 }; 
}//class PacketHeader3 {

public class StreamDescriptor {
public
MideDor
.
DevCon
.
GarvoLix
.
Video
.
GarvoLixStreamType
StreamType;
public
MideDor
.
DevCon
.
GarvoLix
.
Video
.
AudioCodecType
AudioCodec;
public
byte[] ChannelMap = new byte[]{1, 2};
public byte[] StatusBuffer = new byte[1];
}//public class StreamDescriptor {
