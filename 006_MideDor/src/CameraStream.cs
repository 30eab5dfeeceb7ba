/*
 * Opens a camera's binary video stream, strips a four-byte header from each received buffer and
 * writes the rest to a raw data sink. Separately, a static method pushes resolution, frame-rate
 * and bitrate settings to the camera over HTTP. Opening parses the port from the address first;
 * the stream type's path getter then probes TCP port 10081 and overwrites Port with 10081 or
 * 10080, so the probed port is the one the base open uses. The settings method needs no open
 * stream and sends up to three authenticated GET requests, each skipped when its camera-side
 * setting flag is set.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class CameraStream : BinaryStreamBase
{

	/// <summary>
	/// Host is the IP part of the configured address, with the whole address passed as the default.
	/// </summary>
	public CameraStream ( ConnectionParameters conParams, SubStreamParameters subParams ) : base ( conParams, subParams )
	{
		Host = NetworkAddressHelper.GetAddressPart ( conParams.Address, Basic.Utils.Network.AddressPart.IPAddress, conParams.Address );
		AllowMulticast = false;
	}

	
	protected override Boolean TryOpen ()
	{
		// This is set before the path getters because DetectPort overwrites it. For a stream type
		// other than Primary or Alternative no getter runs, so Path is left unchanged and this
		// parsed port (default 80) stays; int.Parse throws on a non-numeric port.
		Port = int.Parse ( NetworkAddressHelper.GetAddressPart ( conParams.Address, Basic.Utils.Network.AddressPart.Port, "80" ) );
		
		if ( subParams.StreamType == StreamTypes.Primary )
		{
			Path = GetPrimaryPath ();
		}
		else if ( subParams.StreamType == StreamTypes.Alternative )
		{
			Path = GetSecondaryPath ();
		}
		
		return base.TryOpen ();
	}


	/// <summary>
	/// Null or empty buffers are ignored; otherwise the first four bytes are skipped, so a 10-byte
	/// buffer writes its last 6 bytes.
	/// </summary>
	protected override void OnDataReceived ( Byte[] buff, Boolean img )
	{
		if ( buff == null || buff.Length == 0 )
		{
			return;
		}
			
		RawDataSink.
			Write ( buff, 4, buff.Length - 4 );
	}


	protected override String GetPrimaryPath ()
	{
		DetectPort ();
		return "/0";
	}


	protected override String GetSecondaryPath ()
	{
		DetectPort ();
		return "/1";
	}


	/// <summary>
	/// A blocking TCP connect to Host on port 10081 decides the port: success keeps 10081, while a
	/// SocketException or any other exception is logged and falls back to 10080. Exceptions from
	/// the probe are not rethrown.
	/// </summary>
	private void DetectPort ()
	{
		try
		{
			using ( TcpClient sock = SocketFactory.CreateTcpClient ( conParams.IsNarrow, conParams.IsIpv6Enabled ) )
			{
				sock.Connect ( Host, 10081 );
				sock.Close ();
			}

			Port = 10081;
		}
		catch ( SocketException  )
		{
			Logger.Log ( "Не удалось открыть порт 10081, возможно другая прошивка или порт закрыт, пробуем 10080" );
			Port = 10080;
		}
		catch ( Exception ex )
		{
			Logger.Error ( ex, "sgdghfgjfkjgdhkyeq" );
			Port = 10080;
		}
			
	}	

	/// <summary>
	/// The stream name and bitrate table depend only on whether the type is Primary; every other
	/// type is treated as secondary.
	/// </summary>
	public static void SetCameraSettings ( ConnectionParameters conParams, SubStreamParameters subParams )
	{
		NetworkCredential cred = new NetworkCredential ( conParams.Login, conParams.Password );
		String ip = NetworkAddressHelper.GetAddressPart ( conParams.Address, Basic.Utils.Network.AddressPart.IPAddress, conParams.Address );
		Int32 port = int.Parse ( NetworkAddressHelper.GetAddressPart ( conParams.Address, Basic.Utils.Network.AddressPart.Port, "80" ) );
		
		
		String s = null;
		String req = null;
		String streamName = null;
		Int32[] camBitrates = null;
		Int32 camBrBottomIndex, camBrTopIndex = 0;
		
		if ( subParams.StreamType == StreamTypes.Primary )
		{
			streamName = "primary";
			camBitrates = new Int32[] 
			{
				2048, 4096, 8192, 12288, 16384
			};
			camBrBottomIndex = 0;
			camBrTopIndex = 4;
		}
		else
		{
			streamName = "secondary";
			camBitrates = new Int32[] 
			{
				1024, 2048, 4096, 6144 
			};
			camBrBottomIndex = 0;
			camBrTopIndex = 3;
		}
		

		if ( !subParams.IsUsingCamResolutionSetting )
		{
            // Width is taken from index 3 up to the "x" and height from after it, so the string
            // must have exactly three characters before the width digits.
            String resStr = ResolutionFormatter.ToResolutionString(subParams.VideoResolution);
			Int32 cross = resStr.IndexOf ( "x" );
			Int32 resWidth = int.Parse ( resStr.Substring ( 3, cross - 3 ) );
			Int32 resHeight = int.Parse ( resStr.Substring ( cross + 1, resStr.Length - cross - 1 ) );
			
			// The first matching band wins, and sizes in no band keep this default. Example:
			// 640x480 falls in the 640–800 by 480–592 band, while 1920x1080 matches nothing
			// because its height is under 1200, so it sends the default.
			String resCode = "104858800";
	
			if ( resWidth >= 160 && resWidth < 256 && resHeight >= 112 && resHeight < 144 )
			{
				resCode = "10485872";
			}
			
			else if ( resWidth >= 256 && resWidth < 320 && resHeight >= 144 && resHeight < 192 )
			{
				resCode = "16777360";
			}
			else if ( resWidth >= 256 && resWidth < 320 && resHeight >= 192 )
			{
				resCode = "16777408";
			}
			
			else if ( resWidth >= 320 && resWidth < 480 && resHeight >= 176 && resHeight < 240 )
			{
				resCode = "20971696";
			}
			else if ( resWidth >= 320 && resWidth < 480 && resHeight >= 240 && resHeight < 272 )
			{
				resCode = "20971760";
			}
			
			else if ( resWidth >= 480 && resWidth < 640 && resHeight >= 272 && resHeight < 368 )
			{
				resCode = "31457552";
			}
			else if ( resWidth >= 480 && resWidth < 640 && resHeight >= 368 && resHeight < 480 )
			{
				resCode = "31457648";
			}
			
			else if ( resWidth >= 640 && resWidth < 800 && resHeight >= 368 && resHeight < 480 )
			{
				resCode = "41943408";
			}
			else if ( resWidth >= 640 && resWidth < 800 && resHeight >= 480 && resHeight < 592 )
			{
				resCode = "41943520";
			}
			
			else if ( resWidth >= 800 && resWidth < 1024 && resHeight >= 480 && resHeight < 592 )
			{
				resCode = "52429280";
			}
			else if ( resWidth >= 800 && resWidth < 1024 && resHeight >= 592 && resHeight < 768 )
			{
				resCode = "52429392";
			}
			
			else if ( resWidth >= 1024 && resWidth < 1280 && resHeight >= 768 )
			{
				resCode = "67109632";
			}
			
			else if ( resWidth >= 1280 && resWidth < 1600 && resHeight >= 720 && resHeight < 960 )
			{
				resCode = "83886800";
			}
			else if ( resWidth >= 1280 && resWidth < 1600 && resHeight >= 960 && resHeight < 1200 )
			{
				resCode = "83887040";
			}
			
			else if ( resWidth >= 1600 && resHeight >= 1200 )
			{
				resCode = "104858800";
			}

			// The full address, port included, goes into the URL, and both the request and the
			// response are logged.
			req = String.Format ( "http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.resolution={2}", conParams.Address, streamName, resCode );
            s = HttpHelper3.Get(cred, req);
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + req + Environment.NewLine + "Ответ: " + Environment.NewLine + s);
		}
		
		
		if ( !subParams.IsUsingCamFrameRateSetting )
		{
			req = String.Format ( "http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.framerate={2}", conParams.Address, streamName, subParams.LiveFrameRate );
            s = HttpHelper3.Get(cred, req);
            Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + req + Environment.NewLine + "Ответ: " + Environment.NewLine + s);
		}
		
		
		if ( !subParams.IsUsingCamCompressionSetting )
		{
			
			// Example with the primary table: the range minimum gives the top entry and the range
			// maximum gives 2048, linear in between. A zero-width compression range gives 2048.
			// Division truncates.
			Int32 compressionWidth = subParams.CompressionRange.MaxValue - subParams.CompressionRange.MinValue;
			Int32 camBrSrior = compressionWidth == 0 ? camBitrates[camBrBottomIndex] : camBitrates[camBrTopIndex] - (subParams.CompressionLevel - subParams.CompressionRange.MinValue) * (camBitrates[camBrTopIndex] - camBitrates[camBrBottomIndex]) / compressionWidth;
			
			// The interpolated value is snapped to the nearest table entry, keeping the smaller
			// one on ties. Example: range 0–100 and level 50 give 16384 − 50·14336/100 = 9216, and
			// 8192 (off by 1024) beats 12288 (off by 3072).
			Int32 securedBitrate = camBitrates[0];
			Int32 bitrateDelta = Math.Abs ( camBitrates[0] - camBrSrior );
			for ( Int32 i = 0; i < camBitrates.Length; i++ )
			{
				Int32 curDelta = Math.Abs ( camBitrates[i] - camBrSrior );
				if ( bitrateDelta > curDelta )
				{
					securedBitrate = camBitrates[i];
					bitrateDelta = curDelta;
				}
			}
			
			
			req = String.Format ( "http://{0}/goform/audio_video?cmd=set&channel=0&video.{1}.bitrate={2}", conParams.Address, streamName, securedBitrate );
            s = HttpHelper3.Get(cred, req);
            Logger.Log("Смена компрессии." + Environment.NewLine + "Запрос: " + req + Environment.NewLine + "Ответ: " + Environment.NewLine + s);
		}
	}
}
