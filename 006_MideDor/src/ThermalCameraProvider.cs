/*
 * Receives a thermal camera's output through a native connect call and turns it into JPEG video
 * frames and temperature events. InitializeStream wires the decoder's FrameWritten event to the
 * base class, then calls Connect repeatedly with three callbacks and waits 10 seconds between
 * attempts until a stop is requested. The frame callback encodes each BGRA buffer to JPEG at
 * quality 85 into one reused buffer and writes it to the decoder. The temperature callback copies
 * the raw floats into a 2D array, raises a temperature event and refreshes the receive time that
 * the cancel callback checks against a 15-second timeout.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Интерфейс взаимодействия для потокового видео с камеры Mobotix.
/// </summary>
class ThermalCameraProvider : FrameProviderBase2
{
	private static readonly TimeSpan _timeOutTimeSpan = TimeSpan.FromSeconds(15);

	private readonly ImageCodecInfo _imageCodec;
	private readonly EncoderParameters _imageEncodingParams;

	/// <summary>
	/// Reset before each Connect and on each temperature callback; frame callbacks do not update
	/// it.
	/// </summary>
	private DateTime _timeLastReceivedFrame;
	private ArchiveFrameDecoder _memoryStuff;

	private Gardalor.IReferencedBytes _allocatedMemRef;
	private MemoryStream _allocatedMemoryStream;

	private readonly ChunkForwarder _byteTag = new ChunkForwarder();

	public ThermalCameraProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_imageCodec = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
		_imageEncodingParams = new EncoderParameters(1);
		_imageEncodingParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 85L);
	}

	protected override bool EnableFrameTimeout(CancellationToken stopToken)
	{
		return true;
	}

	protected override void ReleaseResources()
	{
		// The buffer is disposed and nulled, so the next frame callback allocates a new one along
		// with a new stream.
		if (_memoryStuff != null)
		{
			_memoryStuff.FrameWritten -= base.OnFrameWritten;
		}
		if (_allocatedMemRef != null)
		{
			_allocatedMemRef.Dispose();
			_allocatedMemRef = null;
		}
	}

	protected override void InitializeStream(CancellationToken b)
	{
		_memoryStuff = new ArchiveFrameDecoder(Device);
		_memoryStuff.FrameWritten += base.OnFrameWritten;
		try
		{
			while (!IsStopRequested)
			{
				_timeLastReceivedFrame = DateTime.UtcNow;

				MobotixThermalSdk.Connect(base.ConParams.Address, base.ConParams.Login,
				                          base.ConParams.Password,
				                          new MobotixThermalSdk.TemperatureCallback(TemperaturesConverted),
				                          new MobotixThermalSdk.FrameCallback(FrameConverted),
				                          new MobotixThermalSdk.CancelCallback(ShouldCancel));
				Thread.Sleep(10000);
			}
		}
		catch (Exception ex)
		{
			Logger.LogException(ex, "Mobotix thermal camera connection error");
		}
		// Whether the loop ends on a stop request or on a logged exception, the method always
		// finishes by throwing EndOfStreamException.
		throw new EndOfStreamException("Mobotix thermal stream end");
	}

	private bool ShouldCancel()
	{
		// Cancels when more than 15 seconds have passed since the last Connect attempt or
		// temperature callback, or when a stop is requested.
		if (DateTime.UtcNow - _timeLastReceivedFrame > _timeOutTimeSpan)
			return true;
		return IsStopRequested;
	}

	private unsafe void TemperaturesConverted(IntPtr temps, uint width, uint height)
	{
		float[,] convertedTemps;

		try
		{
			convertedTemps = new float[width, height];
			float* values = (float*)temps;

			for (var j = 0; j < height; j++)
			{
				for (var i = 0; i < width; i++)
				{
					// The native data is row-major while the array is indexed as [column, row].
					// With width 4, element (1, 2) is read from index 2*4+1 = 9.
					convertedTemps[i, j] = values[j * width + i];
				}
			}

			_timeLastReceivedFrame = DateTime.UtcNow;

			var tempEventParams = new TemperatureMeasurementDeviceEvent(convertedTemps);

			OnCameraTemperatureGet(tempEventParams);
		}
		catch (Exception ex)
		{
			Logger.LogException(ex, "Failed to convert temperatures " + width + "x" + height);
		}
	}

	private void FrameConverted(IntPtr bgraImageBytesPointer, uint width, uint height)
	{
		try
		{
			//creating a bitmap from a Pointer to a byte array with the image data

			using (var bitmap = new Bitmap((int)width, (int)height, (int)width * 4, PixelFormat.Format32bppRgb,
				bgraImageBytesPointer)) //stride=4*image-width
			{
				//converting the Bitmap into a Jpeg and return a Framebuffer for the rawFrameBuffer

				if (_allocatedMemRef == null)
				{
					// The size comes from the first frame only, as width*height*4, so 320x240
					// gives 307200 bytes. Later frames rewind and reuse the same fixed stream, and
					// a JPEG that doesn't fit makes the stream throw, which is caught and logged
					// below.
					var bufferCapasity = width * height * 4;
					_allocatedMemRef = Device.CreateReferencedBytes((int)bufferCapasity);
					_allocatedMemoryStream = new MemoryStream(_allocatedMemRef.Buffer, _allocatedMemRef.Offset, _allocatedMemRef.Length);
				}
				else
					_allocatedMemoryStream.Position = 0;

				bitmap.Save(_allocatedMemoryStream, _imageCodec, _imageEncodingParams);
				// After Save, Position equals the JPEG length, so only the bytes just encoded are
				// passed to the decoder.
				_memoryStuff.WriteFrame(_allocatedMemRef.Buffer, _allocatedMemRef.Offset, (int)_allocatedMemoryStream.Position, true, _byteTag);
			}
		}
		catch (Exception ex)
		{
			Logger.LogException(ex, "Failed to raw frame to jpeg " + width + "x" + height);
		}
	}
}
