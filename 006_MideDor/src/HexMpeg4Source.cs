/*
 * Reads an MPEG-4 video stream from the camera over a multipart HTTP response and sends
 * resolution, frame rate and quality settings to the camera. PlaybackLoop pulls one part at a time
 * from ResponseStream. It turns the part's hex user data into a header block, then passes that
 * block and the part body through ProcessPayload. ProcessPayload splits the bytes on the MPEG-4
 * start bytes and hands each piece to an Mpeg4FrameParser5, which reports finished frames to
 * OnMpeg4Frame. SetCameraSettings is static and does not touch the stream state.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Text; 
using System.Threading; 
using System.Net; 
using Gardalor.Config; 
using Gardalor.Frames; 
using Gardalor.Frames.Video; 
using Gardalor; 
using Gardalor.RealTimeFrameProviding; 
using Basic.Device.CameraService; 
using Basic.Utils.Network; 
using System.Web; 

public class HexMpeg4Source: Mpeg4StreamBase3 
{ 
	/// <summary>
	/// Fixed bytes placed in front of every header block that ConvertToBinaryData builds.
	/// </summary>
	private byte[] headerPrefix = new byte[] { 0, 0, 1, 0xB0, 0x01, 0x00, 0x00, 0x01, 0xB5, 0x89, 0x13 }; 

	/// <summary>
	/// Splits the address into host and port, using port 80 when none is given. int.Parse throws if
	/// the port part is not numeric.
	/// </summary>
	public HexMpeg4Source(ConnectionParameters conParams, SubStreamParameters subParams) 
		: base(conParams, subParams) 
	{ 
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address); 
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80")); 
		Path2 = "/goform/mpeg4"; 
		ContentBase = "http://" + host + ":" + port + Path2; 
	} 

	/// <summary>
	/// Runs until cancellation. It needs ResponseStream to be open already, and it builds a fresh
	/// parser for each run, subscribed before any data is fed.
	/// </summary>
	protected override void PlaybackLoop(CancellationToken cancelToken) 
	{ 
		frameParser = new Mpeg4FrameParser5(); 
		frameParser.FrameReceived += OnMpeg4Frame; 
		frameParser.Reset(); 

		// A null part ends playback with SubStreamException, since the parser has nothing left to
		// read.
		MultipartFrameParser stream = new MultipartFrameParser(ResponseStream); 
		while (!cancelToken.IsCancellationRequested) 
		{ 
			byte[] frame = stream.ReadFrame(); 
			if (frame == null) 
				throw new SubStreamException("Парсер возвратил пустой массив."); 

			// The header block goes in before the frame body, so the parser holds its stored
			// headers before the frame's chunks arrive. An empty Userdata0 gives null, which
			// ProcessPayload ignores.
			byte[] userData = ConvertToBinaryData(stream.Userdata0); 
			ProcessPayload(userData); 
			ProcessPayload(frame); 
		} 
	} 
	/// <summary>
	/// Pairs of hex digits become bytes, zero-padded to at least 29 bytes and prefixed with
	/// headerPrefix. Example: "1A2" gives the digits 1, 10, 2. One full pair gives byte 26, the odd
	/// last digit is dropped, 28 zero bytes follow, and the result is 11 + 29 = 40 bytes.
	/// </summary>
	private byte[] ConvertToBinaryData(string hexText) 
	{ 
		if (string.IsNullOrEmpty(hexText)) 
		{ 
			return null; 
		} 
		// Characters other than 0–9 and uppercase A–F leave their slot at 0.
		byte[] hexDigits = new byte[hexText.Length]; 
		for (int i = 0; i < hexText.Length; i++) 
		{ 
			switch (hexText.Substring(i, 1)) 
			{ 
				case "0": 
					hexDigits[i] = 0; 
					break; 

				case "1": 
					hexDigits[i] = 1; 
					break; 

				case "2": 
					hexDigits[i] = 2; 
					break; 

				case "3": 
					hexDigits[i] = 3; 
					break; 

				case "4": 
					hexDigits[i] = 4; 
					break; 

				case "5": 
					hexDigits[i] = 5; 
					break; 

				case "6": 
					hexDigits[i] = 6; 
					break; 

				case "7": 
					hexDigits[i] = 7; 
					break; 

				case "8": 
					hexDigits[i] = 8; 
					break; 
				case "9": 
					hexDigits[i] = 9; 
					break; 
				case "A": 
					hexDigits[i] = 10; 
					break; 
				case "B": 
					hexDigits[i] = 11; 
					break; 
				case "C": 
					hexDigits[i] = 12; 
					break; 
				case "D": 
					hexDigits[i] = 13; 
					break; 
				case "E": 
					hexDigits[i] = 14; 
					break; 
				case "F": 
					hexDigits[i] = 15; 
					break; 
			} 
		} 
		// The buffer is at least 29 bytes long. Seventy digits give 35 bytes.
		byte[] configBytes = new byte[Math.Max(29, hexDigits.Length / 2)]; 
		for (int i = 0; i < Math.Min(hexDigits.Length / 2, configBytes.Length); i++) 
		{ 
			configBytes[i] = (byte) (hexDigits[2 * i] * 16 + hexDigits[2 * i + 1]); 
		} 
		return Enumerable.ToArray(ByteArrayJoiner.Concat2(headerPrefix, configBytes)); 
	} 

	protected override void ProcessPayload(byte[] bytearr) 
	{ 
		if (bytearr == null || bytearr.Length == 0) 
			return; 
		// The parser reads the fourth byte of each piece as its code, so each piece is expected to
		// begin at a start code. Empty pieces are skipped.
		List<byte[]> list = FrameAssembler4.SplitOnDelimiter(bytearr, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4)); 
		foreach (byte[] arr in list) 
		{ 
			if (arr != null && arr.Length != 0) 
			{ 
				frameParser.HandleFrameData(arr, 0, arr.Length, StreamId, ref startTicks); 
			} 
		} 
	} 

	protected string GetExtraQueryString() 
	{ 
		return null; 
	} 

	protected string GetExtraHeaders() 
	{ 
		return null; 
	} 

	/// <summary>
	/// Each of the three settings is sent only when the camera's own value is not selected.
	/// Exceptions from a request are swallowed, so each setting is still attempted and the log line
	/// is still written.
	/// </summary>
	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) 
	{ 
		NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password); 

		string ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address); 
		int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80")); 

		string response = null; 
		string url = null; 
		if (!subParams.IsUsingCamResolutionSetting) 
		{ 
			// The code must contain "x". Without it, IndexOf returns -1 and Substring throws,
			// outside any try.
			string sresolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution); 
			int xPos = sresolution.IndexOf("x"); 
			int width = int.Parse(sresolution.Substring(0,xPos)); 
			int height = int.Parse(sresolution.Substring(xPos+1, sresolution.Length-xPos-1)); 
			string resolution = "0"; 
			// Example: 352x288 gives "8" and 800x600 gives "7". 640x240 meets neither test and
			// stays "0", as does 160x120.
			if (width >= 320 & width < 640 & height >= 240 & height < 480) 
			{ 
				resolution = "8"; 
			} 
			else if (width >= 640 && height >= 480) 
			{ 
				resolution = "7"; 
			} 
			url = string.Format("http://{0}/config_video.cgi", conParams.Address); 
			try { response = CameraHttpClient3.SendRequest(cred, url, "f_Resolution=" + resolution, System.Text.Encoding.ASCII); } 
			catch 
			{ 
			} 
			Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + Environment.NewLine + response); 
		} 
		if (!subParams.IsUsingCamFrameRateSetting) 
		{ 
			url = string.Format("http://{0}/config_video.cgi", conParams.Address); 
			try { response = CameraHttpClient3.SendRequest(cred, url, "f_Framerate=" + subParams.LiveFrameRate, System.Text.Encoding.ASCII); } 
			catch 
			{ 
			} 
			Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + Environment.NewLine + response); 
		} 
		if (!subParams.IsUsingCamCompressionSetting) 
		{ 
			// Integer division: a level of 7 gives 28/10 = 2, and 10 gives 4.
			int quality = 4*subParams.CompressionLevel/10; 
			url = string.Format("http://{0}/config_video.cgi", conParams.Address); 
			try { response = CameraHttpClient3.SendRequest(cred, url, "f_Quality=" + quality, System.Text.Encoding.ASCII); } 
			catch 
			{ 
			} 
			Logger.Log("Смена компрессии." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + Environment.NewLine + response); 
		} 
	} 
} 
