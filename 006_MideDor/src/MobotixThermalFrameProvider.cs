/*
 * Feeds a thermal camera stream from a native SDK into the frame pipeline. PlaybackLoop creates
 * the decoder, subscribes PushFrame to it and hands three callbacks to MobotixThermalSdk.Connect.
 * Temperature grids become TemperatureMeasurementDeviceEvent instances, while BGRA frames are
 * JPEG-encoded into one reused buffer and submitted to the decoder. _lastMessage is shared by the
 * loop, the temperature callback and the stall check, and ClearSources unsubscribes from the
 * decoder and releases the buffer.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;

internal class MobotixThermalFrameProvider : CameraStreamBase
{
	// ReSharper disable once InconsistentNaming

	private readonly ImageCodecInfo _myJpegCodecInfo;

	private readonly EncoderParameters _myEncoderParams;

	/// <summary>
	/// Set before each Connect call and on each temperature callback; OnConnectionIndicator
	/// measures the silence since this time against ConnectTimeout.
	/// </summary>
	private DateTime _lastMessage;

	private VideoStreamDecoder _videoClient;
	private IReferencedBytes _encodedJpeg;
	private MemoryStream _writeStream;

	private readonly PlainVideoCodec _rawFrameMemoryNotifier = new PlainVideoCodec();

	private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(15);
	
	public MobotixThermalFrameProvider(
		ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		var codecs = ImageCodecInfo.GetImageEncoders();
		// First throws if no JPEG encoder is registered.
		_myJpegCodecInfo = codecs.First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
		
		var encParams = new EncoderParameters(1);
		// Quality 85 on the 0–100 JPEG scale, reused for every frame.
		encParams.Param[0] = new EncoderParameter(Encoder.Quality, 85L);
		
		_myEncoderParams = encParams;
	}
	
	protected override bool OpenStream(CancellationToken ct)
	{
		return true;
	}

	protected override void ClearSources()
	{
		if (_videoClient != null)
		{
			_videoClient.FrameReceived -= PushFrame;
		}

		if (_encodedJpeg != null)
		{
			_encodedJpeg.Dispose();
			_encodedJpeg = null;
		}
	}

	protected override void PlaybackLoop(CancellationToken ct)
	{
		_videoClient = new VideoStreamDecoder(memoryManager);
		_videoClient.FrameReceived += PushFrame;
		try
		{
			while (!isRunning)
			{
				_lastMessage = DateTime.UtcNow;
				
				MobotixThermalSdk.Connect(
					ConParams.Address,
					ConParams.Login,
					ConParams.Password,
					OnRawTemperatures,
					OnRawFrame,
					OnConnectionIndicator);

				if (!isRunning)
				{
					// Waits up to ten seconds before reconnecting, and returns early once the
					// token is cancelled.
					ct.WaitHandle.WaitOne(10000);
				}
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, "Mobotix thermal camera connection error");
		}
		// Reached both after the loop ends and after a logged error.
		throw new EndOfStreamException("Mobotix thermal stream end");
	}

	// ReSharper disable once UnusedMethodReturnValue.Local
	private bool OnConnectionIndicator()
	{
		// Reports true once no temperature data has arrived for more than 15 seconds; otherwise it
		// passes isRunning through.
		if (DateTime.UtcNow - _lastMessage > ConnectTimeout)
		{
			// Timeout - no incoming messages from camera
			return true;
		}
		
		return isRunning;
	}

	private unsafe void OnRawTemperatures(IntPtr temps, uint width, uint height)
	{
		try
		{
			var values = new float[width, height];

			var temperatures = (float*)temps;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// The source is row-major: with width 4, pixel x=1, y=2 is read at index 2*4+1
					// = 9.
					values[x, y] = *(temperatures + (y * width + x));
				}	
			}

			_lastMessage = DateTime.UtcNow;

			var ev = new TemperatureMeasurementDeviceEvent(values);
			RaiseEvent(ev);
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, $"Failed to convert temperatures {width}x{height}");
		}
	}
	
	private void OnRawFrame(IntPtr bgraImageBytesPointer, uint width, uint height)
	{
		try
		{
			using (var bitmap = new System.Drawing.Bitmap(
				(int)width, (int)height, (int)width * 4,
				PixelFormat.Format32bppRgb,
				bgraImageBytesPointer))
			{
				if (_encodedJpeg == null)
				{
					// Sized as the raw BGRA frame, width*height*4 bytes; the buffer is created
					// once and reused, and later frames rewind the stream instead.
					var fakeHeaderSize = width * height * 4;
					_encodedJpeg = memoryManager.CreateReferencedBytes((int)fakeHeaderSize);
					
					_writeStream = new MemoryStream(
						_encodedJpeg.Buffer, _encodedJpeg.Offset, _encodedJpeg.Length);
				}
				else
				{
					_writeStream.Position = 0;
				}

				bitmap.Save(_writeStream, _myJpegCodecInfo, _myEncoderParams);

				// Submits only the bytes written for this frame, up to the stream position.
				_videoClient.Submit(
					_encodedJpeg.Buffer,
					_encodedJpeg.Offset,
					(int)_writeStream.Position,
					true,
					_rawFrameMemoryNotifier);
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, $"Failed to raw frame to jpeg {width}x{height}");
		}
	}
}
