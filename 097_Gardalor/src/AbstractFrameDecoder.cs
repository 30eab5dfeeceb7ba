/*
 * Converts a decoded frame's raw planar 4:2:0 buffer into a full-resolution YCbCr buffer or a BGR
 * buffer, and runs one decode pass through a DecodeContext2. Each output buffer is cached in a
 * field: BGR is taken from a pooled BuffBgr or BuffYCbCr store when one is set, reallocated if its
 * length is wrong, and the new array is registered back under the same id. The raw input comes
 * from GetRawBuffer. TryDecodeFrame can fill bgrBuffer directly, and ReadYCbCrBytes then derives
 * YCbCr from that BGR data instead of the raw planes. Frame-state changes after a successful
 * decode are made under lock(this).
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal abstract class AbstractFrameDecoder : DecodedFrameBase
{
	public AbstractFrameDecoder(IReferencedBytes buffer) : base(buffer)
	{
	}

	public unsafe override byte[] ReadYCbCrBytes()
	{
		if (this.bgrBuffer != null)
		{
			return YCbCrConverter.FromBgr(this.bgrBuffer, this.width, this.height);
		}
		byte[] array = this.GetRawBuffer();
		if (array == null)
		{
			return null;
		}
		// Plane sizes for 4:2:0: the Y plane is bufferWidth*bufferHeight and each chroma plane a
		// quarter of it. For 640x480: 307200 and 76800 bytes, with an output of 921600 bytes.
		int num = this.bufferWidth * this.bufferHeight;
		int num2 = this.bufferWidth * this.bufferHeight >> 2;
		int num3 = this.width >> 1;
		int num4 = this.height >> 1;
		Guid bufferId = default(Guid);
		if (this.BuffYCbCr != null)
		{
			this.yCbCrBuffer = this.BuffYCbCr.AcquireBuffer(ref bufferId);
			this.yCbCrBufferId = bufferId;
		}
		int num5 = num * 3;
		// A pooled buffer of the wrong size is replaced, and the replacement is stored under the
		// acquired id so the pool keeps tracking it.
		if (this.yCbCrBuffer == null || this.yCbCrBuffer.Length != num5)
		{
			this.yCbCrBuffer = new byte[num5];
			if (this.BuffYCbCr != null)
			{
				this.BuffYCbCr.UpdateBuffer(this.yCbCrBufferId, this.yCbCrBuffer);
			}
		}
		Buffer.BlockCopy(array, 0, this.yCbCrBuffer, 0, num);
		// The source Cb plane starts right after Y and Cr follows it. In the output, Cb starts at
		// num and Cr at 2*num, since every plane is full size.
		fixed (byte* ptr = &array[num])
		{
			fixed (byte* ptr2 = &array[num + num2])
			{
				fixed (byte* ptr3 = &this.yCbCrBuffer[num])
				{
					fixed (byte* ptr4 = &this.yCbCrBuffer[num << 1])
					{
						// The loops cover half the visible width and height, but rows are
						// addressed with the bufferWidth stride, which is bufferWidth/2 in the
						// source chroma planes.
						for (int i = 0; i < num4; i++)
						{
							for (int j = 0; j < num3; j++)
							{
								byte b = ptr[j + i * (this.bufferWidth >> 1)];
								// Each chroma sample is copied into a 2x2 block at rows 2i and
								// 2i+1, columns 2j and 2j+1. With bufferWidth 4, i=1 and j=0,
								// source index 2 fills output indexes 8, 9, 12 and 13.
								ptr3[(j + i * this.bufferWidth << 1) + 1] = (ptr3[j + i * this.bufferWidth << 1] = b);
								ptr3[(j << 1) + ((i << 1) + 1) * this.bufferWidth + 1] = (ptr3[(j << 1) + ((i << 1) + 1) * this.bufferWidth] = b);
								byte b2 = ptr2[j + i * (this.bufferWidth >> 1)];
								ptr4[(j + i * this.bufferWidth << 1) + 1] = (ptr4[j + i * this.bufferWidth << 1] = b2);
								ptr4[(j << 1) + ((i << 1) + 1) * this.bufferWidth + 1] = (ptr4[(j << 1) + ((i << 1) + 1) * this.bufferWidth] = b2);
							}
						}
					}
				}
			}
		}
		return this.yCbCrBuffer;
	}

	public override byte[] ReadBgrBytes()
	{
		if (this.bgrBuffer != null)
		{
			return this.bgrBuffer;
		}
		byte[] array = this.GetRawBuffer();
		if (array == null)
		{
			return null;
		}
		Guid bufferId = default(Guid);
		if (this.BuffBgr != null)
		{
			this.bgrBuffer = this.BuffBgr.AcquireBuffer(ref bufferId);
			this.bgrBufferId = bufferId;
		}
		int bgrSize = this.bufferWidth * this.bufferHeight * 3;
		if (this.bgrBuffer == null || this.bgrBuffer.Length != bgrSize)
		{
			this.bgrBuffer = new byte[bgrSize];
			if (this.BuffBgr != null)
			{
				this.BuffBgr.UpdateBuffer(this.bgrBufferId, this.bgrBuffer);
			}
		}
		base.ValidateCachedData();
		// The converter signals success with 0. Any other result drops the cached BGR buffer so
		// that no partly written data is returned later.
		if (PixelFormatConverter.YCbCr420ToBgr(array, this.bufferWidth, this.bufferHeight, this.bgrBuffer) == 0)
		{
			return this.bgrBuffer;
		}
		this.bgrBuffer = null;
		return null;
	}

	protected bool TryDecodeFrame(DecodeContext2 context, bool ignoreDisplayedFlag, bool needReconstruct, ref bool gotNewFrame)
	{
		// Without tagged data no decode is attempted and the out flag is left untouched.
		if (!context.HasTaggedData)
		{
			return false;
		}
		VideoRequiredTypes types = this.requiredTypes;
		FrameBuffer frameBuffer = new FrameBuffer
		{
			DecodedData = this.decodedData as byte[]
		};
		PacketBuffer packetBuffer = new PacketBuffer
		{
			Data = this.bgrBuffer,
			ExtraBytes = null
		};
		bool flag;
		// Reconstruct variants also fill frameBuffer with decoded data and format. The others fill
		// only packetBuffer.
		if (needReconstruct)
		{
			flag = (ignoreDisplayedFlag ? context.DecodeAndReconstructIgnoringDisplayed(this.sourceBytes, ref types, ref frameBuffer, ref packetBuffer, FrameSize.Empty) : context.DecodeAndReconstruct(this.sourceBytes, ref types, ref frameBuffer, ref packetBuffer, FrameSize.Empty));
		}
		else
		{
			flag = (ignoreDisplayedFlag ? context.DecodeIgnoringDisplayed(this.sourceBytes, ref types, ref packetBuffer) : context.Decode(this.sourceBytes, ref types, ref packetBuffer));
		}
		// Owner is assigned whether or not the decode succeeded.
		context.Owner = this;
		if (flag)
		{
			this.bgrBuffer = packetBuffer.Data;
			// The frame's width and height are taken from packetBuffer.Offset and Length.
			this.width = packetBuffer.Offset;
			this.height = packetBuffer.Length;
			lock (this)
			{
				this.lastRequiredTypes = this.requiredTypes;
				if (this.requiredTypes.HasFlag(VideoRequiredTypes.ReceiveEntryFrameId))
				{
					this.requiredTypes &= ~VideoRequiredTypes.ReceiveEntryFrameId;
				}
				this.UpdateRawData(packetBuffer.ExtraBytes);
				if (needReconstruct)
				{
					this.requiredTypes |= VideoRequiredTypes.ReceiveRawData;
					this.decodedData = frameBuffer.DecodedData;
					this.SetFrameFormat(frameBuffer.Pts, frameBuffer.PixelFormat, frameBuffer.Dts);
				}
				// gotNewFrame is only ever set to true here, so the caller must initialise it.
				if (packetBuffer.Flags != 0)
				{
					gotNewFrame = true;
				}
			}
		}
		return flag;
	}
}
