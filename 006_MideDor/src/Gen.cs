using MideDor.DevCon.Compro.Basic.Deprecated;
using MideDor.DevCon.Compro.Basic.Interfaces;
using MideDor.DevCon.Compro.Basic.RTP;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Basic.Deprecated;
using System;
using System.IO;
using System.Linq;
using System.Text;

#pragma warning disable 162

/// <summary>
///     Представляет структурированную информацию об ответах при работе с RTSP-сервером.
/// </summary>
public class RtspSession3 : RtspSessionBase2
{
	public byte[] VideoConfigBytes;

	/// <summary>
	///     Создает новый экземпляр класса <see cref="RtspSession3"/>.
	/// </summary>
	public RtspSession3()
		: base()
	{

	}

	/// <summary>
	///		Производит инициализацию исходя из ответа на DESCRIBE-запрос.
	/// </summary>
	/// <param name="content">Содержимое ответа.</param>
	/// <returns>True, если инициализация завершилась успешно, и false - в противном случае.</returns>
	public override bool ParseSdp(string content, bool option)
	{
		// The copy means content itself is never modified here. A null content throws at this
		// point.
		string s = (string)content.Clone();
		string tempStr1, tempStr2;
		// Both CR and LF become '%' so that '%' can serve as the single end-of-line terminator in
		// the field lookups below.
		s = s.Replace("\r", "%");
		s = s.Replace("\n", "%");
		if (!string.IsNullOrEmpty(tempStr1 = ResponseParser.GetFieldValue(s, "Content-Base", new Char[] { ':', ' ' }, new Char[] { '%' })))
		{
			ContentBase = tempStr1;
		}
		// From here on, s holds only the text after the "video" keyword, so every later lookup in
		// this method searches from that point onward.
		s = ResponseParser.GetFieldValue(s, "video", new Char[] { ' ' }, new Char[] { });
		VideoPayloadText = ResponseParser.GetFieldValue(s, "0", new Char[] { ' ' }, new Char[] { ' ' });
		if (!string.IsNullOrEmpty(tempStr2 = ResponseParser.GetFieldValue(s, "RTP/AVP", new Char[] { ' ' }, new Char[] { '%', '?', ' ' })))
		{
			// int.Parse throws on a non-numeric value, so a malformed payload type raises an
			// exception instead of returning false.
			VideoPayloadType = int.Parse(tempStr2);
		}
		else
		{
			return false;
		}
		// The prefix "track" is added back because the lookup starts after the 'k' of "track".
		// Without a track attribute the URL becomes just "track".
		VideoTrackUrl = "track" + ResponseParser.GetFieldValue(s, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });
		string config = ResponseParser.GetFieldValue(s, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
		if (config == string.Empty)
		{
			return false;
		}
		// Upper-casing lets the switch below match only "A" to "F" and still accept lower-case
		// hex.
		config = config.ToUpper();
		byte[] configBuffer = new byte[config.Length];
		for (int i = 0; i < config.Length; i++)
		{
			switch (config.Substring(i, 1))
			{
				case "0":
					configBuffer[i] = 0;
					break;
				case "1":
					configBuffer[i] = 1;
					break;
				case "2":
					configBuffer[i] = 2;
					break;
				case "3":
					configBuffer[i] = 3;
					break;
				case "4":
					configBuffer[i] = 4;
					break;
				case "5":
					configBuffer[i] = 5;
					break;
				case "6":
					configBuffer[i] = 6;
					break;
				case "7":
					configBuffer[i] = 7;
					break;
				case "8":
					configBuffer[i] = 8;
					break;
				case "9":
					configBuffer[i] = 9;
					break;
				case "A":
					configBuffer[i] = 10;
					break;
				case "B":
					configBuffer[i] = 11;
					break;
				case "C":
					configBuffer[i] = 12;
					break;
				case "D":
					configBuffer[i] = 13;
					break;
				case "E":
					configBuffer[i] = 14;
					break;
				case "F":
					configBuffer[i] = 15;
					break;
				// Any character that is not a hex digit leaves its slot at 0, so it decodes as the
				// digit "0" rather than failing the parse.
				default:
					break;
			}
		}
		// Always at least 29 bytes, so a short config still yields a 29-byte array padded with
		// zeros. Example: "000001B0" (8 hex digits) gives 4 decoded bytes followed by 25 zeros.
		// Longer configs keep their full length of digits / 2 bytes.
		byte[] buffer = new byte[Math.Max(29, configBuffer.Length / 2)];
		for (int i = 0; i < Math.Min(configBuffer.Length / 2, buffer.Length); i++)
		{
			// Pairs two nibbles into one byte, high digit first: "1B" becomes 1 * 16 + 11 = 27.
			// With an odd digit count the last digit is dropped.
			buffer[i] = (byte)(configBuffer[i * 2] * 16 + configBuffer[i * 2 + 1]);
		}
		VideoConfigBytes = buffer;
		if (RequestedStreamType == RtspStreamType.AudioOnly // Если на аудио
			|| RequestedStreamType == RtspStreamType.VideoAndAudio) // ИЛИ видео+аудио
		{
			// Narrows s again to the text after "audio". Audio fields are found only if the audio
			// section comes after the video section in the description.
			s = ResponseParser.GetFieldValue(s, "audio", new Char[] { ' ' }, new Char[] { });
			if (!string.IsNullOrEmpty(tempStr2 = ResponseParser.GetFieldValue(s, "RTP/AVP", new Char[] { ' ' }, new Char[] { '%', '?', ' ' })))
			{
				AudioPayloadType = int.Parse(tempStr2);
				AudioTrackUrl = "track" + ResponseParser.GetFieldValue(s, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });
				// Lower-casing makes "mpeg", "amr", "mode" and "rtpmap" match whatever case the
				// server uses. Track and payload values were read before this line, so their case
				// is kept.
				s = s.ToLower();
				string mpResult = ResponseParser.GetFieldValue(s, "rtpmap", new char[] { ' ' }, new char[] { '/' });
				MemoryStream memStream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(memStream);
				string audioType = string.Empty;
				// The branches are checked in order. Any rtpmap value that matches none of "mpeg",
				// "726" or "amr" is treated as ADPCM.
				if (mpResult.Contains("mpeg"))
				{
					audioType = EncodingFormats.MPEGLevel3.ToString();
					string mode = ResponseParser.GetFieldValue(s, "mode", new char[] { ';' }, new char[] { '%' });
					// BinaryWriter writes this int as 4 bytes, little-endian, ahead of the name
					// bytes. A reader needs that length to tell where the name ends and the codec
					// parameter begins.
					writer.Write(audioType.Length);
					writer.Write(Encoding.UTF8.GetBytes(audioType));
					// The mode text follows the name with no length prefix, so it takes up the
					// rest of AudioConfigBytes.
					writer.Write(Encoding.UTF8.GetBytes(mode));
				}
				else if (mpResult.Contains("726"))
				{
					audioType = EncodingFormats.AudioG726.ToString();
					string g726 = ResponseParser.GetFieldValue(s, "726", new char[] { '-' }, new char[] { '/' });
					writer.Write(audioType.Length);
					writer.Write(Encoding.UTF8.GetBytes(audioType));
					writer.Write(Encoding.UTF8.GetBytes(g726));
				}
				else if (mpResult.Contains("amr"))
				{
					audioType = EncodingFormats.AudioWAMR.ToString();
					writer.Write(audioType.Length);
					writer.Write(Encoding.UTF8.GetBytes(audioType));
				}
				else
				{
					audioType = EncodingFormats.ADPCM.ToString();
					writer.Write(audioType.Length);
					writer.Write(Encoding.UTF8.GetBytes(audioType));
				}
				// The stream is copied out before the writer closes. Closing the writer also
				// closes the stream it wraps.
				AudioConfigBytes = new byte[memStream.Length];
				memStream.Seek(0, SeekOrigin.Begin);
				memStream.Read(AudioConfigBytes, 0, (int)memStream.Length);
				writer.Close();
				memStream.Close();
				// ActualStreamType becomes VideoAndAudio even when only AudioOnly was requested.
				ActualStreamType = RtspStreamType.VideoAndAudio;
			}
			else
			{
				ActualStreamType = RtspStreamType.VideoOnly;
				// Missing audio is only logged. The method still returns true with video only.
				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}
		}
		else
		{
			ActualStreamType = RtspStreamType.VideoOnly;
		}
		return true;
	}

	/// <summary>
	///		Производит инициализацию исходя из ответа на SETUP-запрос.
	/// </summary>
	/// <param name="content">Содержимое ответа.</param>
	/// <returns>True, если инициализация завершилась успешно, и false - в противном случае.</returns>
	public override bool ParseSetupResponse(string content, bool option)
	{
		string tempStr = null;
		if (string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' })))
		{
			// When the reply has no timeout field, a session timeout of 15 is used.
			SessionTimeout = 15;
		}
		else
		{
			SessionTimeout = int.Parse(tempStr);
		}
		// SessionId is mandatory. The value runs up to ';' or the line end, so any ";timeout="
		// suffix is left out.
		SessionId = ResponseParser.GetFieldValue(content, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(SessionId))
		{
			return false;
		}
		// Interleaved channels take priority. The client_port pair is read only when the reply has
		// no interleaved field.
		if (string.IsNullOrEmpty(RtpChannel = ResponseParser.GetFieldValue(content, "interleaved", new char[] { '=' }, new char[] { '-' })))
		{
			if (string.IsNullOrEmpty(RtpChannel = ResponseParser.GetFieldValue(content, "client_port", new char[] { '=' }, new char[] { '-' })))
			{
				return false;
			}
		}
		// Reads the second number of the "a-b" pair, which sits after the '-'.
		if (string.IsNullOrEmpty(RtcpChannel = ResponseParser.GetFieldValue(content, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' })))
		{
			if (string.IsNullOrEmpty(RtcpChannel = ResponseParser.GetFieldValue(content, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' })))
			{
				return false;
			}
		}
		// The ports are parsed independently of the channel fields, so with interleaved transport
		// the port fields keep their previous values.
		if (!string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "client_port", new char[] { '=' }, new char[] { '-' })))
		{
			ClientRtpPort = int.Parse(tempStr);
		}
		if (!string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' })))
		{
			ClientRtcpPort = int.Parse(tempStr);
		}
		if (!string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "server_port", new char[] { '=' }, new char[] { '-' })))
		{
			ServerRtpPort = int.Parse(tempStr);
		}
		if (!string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' })))
		{
			ServerRtcpPort = int.Parse(tempStr);
		}

		return true;
	}

	/// <summary>
	///		Производит разбор транспортных параметров аудиопотока из ответа на SETUP-запрос.
	/// </summary>
	/// <param name="content">Содержимое ответа.</param>
	/// <returns>True, если инициализация завершилась успешно, и false - в противном случае.</returns>
	public override bool ParseTransport(string content, bool option)
	{
		// Same order as in ParseSetupResponse, but the results go into the audio fields, so the
		// video channels stay unchanged.
		if (string.IsNullOrEmpty(AudioRtpChannel = ResponseParser.GetFieldValue(content, "interleaved", new char[] { '=' }, new char[] { '-' })))
		{
			if (string.IsNullOrEmpty(AudioRtpChannel = ResponseParser.GetFieldValue(content, "client_port", new char[] { '=' }, new char[] { '-' })))
			{
				return false;
			}
		}
		if (string.IsNullOrEmpty(AudioRtcpChannel = ResponseParser.GetFieldValue(content, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' })))
		{
			if (string.IsNullOrEmpty(AudioRtcpChannel = ResponseParser.GetFieldValue(content, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' })))
			{
				return false;
			}
		}
		string tempStr;
		if (!string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "client_port", new char[] { '=' }, new char[] { '-' })))
		{
			AudioClientRtpPort = int.Parse(tempStr);
		}
		if (!string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' })))
		{
			AudioClientRtcpPort = int.Parse(tempStr);
		}
		if (!string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "server_port", new char[] { '=' }, new char[] { '-' })))
		{
			AudioServerRtpPort = int.Parse(tempStr);
		}
		if (!string.IsNullOrEmpty(tempStr = ResponseParser.GetFieldValue(content, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' })))
		{
			AudioServerRtcpPort = int.Parse(tempStr);
		}
		return true;
	}
}

/// <summary>
///     Представляет структурированную информацию об ответах при работе с RTSP-сервером.
/// </summary>
public abstract class RtspSessionBase2
{
	// The flag RtspClientBase2.SetupVideo reads (under its obfuscated name, which is kept) before it
	// puts the stream's own address in ContentBase; nothing sets it, so it stays false.
	public bool _L9e3R1K2VY4ORx60HAS7LkJCVbf;

	// The Authorization header text TcpRtspClient2 keeps with the session (its DESCRIBE builder sets it,
	// then sends it); the digest challenge stays in Authorization.
	public string AuthorizationHeader;

	// Set by the RtspSessionPrimary/Secondary/Alternate clients from their constructor; nothing reads it.
	public bool NeedSendUserAgent;

	/// <summary>
	///     Начальный канал (или порт клиента) видеопотока.
	/// </summary>
	public string RtpChannel;

	/// <summary>
	///     Конечный канал (или порт клиента) видеопотока.
	/// </summary>
	public string RtcpChannel;

	/// <summary>
	///     RTP-порт клиента (видео).
	/// </summary>
	public int ClientRtpPort;

	/// <summary>
	///     RTCP-порт клиента (видео).
	/// </summary>
	public int ClientRtcpPort;

	/// <summary>
	///     RTP-порт сервера (видео).
	/// </summary>
	public int ServerRtpPort;

	/// <summary>
	///     RTCP-порт сервера (видео).
	/// </summary>
	public int ServerRtcpPort;

	/// <summary>
	///     RTP-порт клиента (аудио).
	/// </summary>
	public int AudioClientRtpPort;

	/// <summary>
	///     RTCP-порт клиента (аудио).
	/// </summary>
	public int AudioClientRtcpPort;

	/// <summary>
	///     RTP-порт сервера (аудио).
	/// </summary>
	public int AudioServerRtpPort;

	/// <summary>
	///     RTCP-порт сервера (аудио).
	/// </summary>
	public int AudioServerRtcpPort;

	/// <summary>
	///     Управляющая сущность, соотносимая с видеопотоком.
	/// </summary>
	public string VideoTrackUrl;

	/// <summary>
	///     Управляющая сущность, соотносимая с аудиопотоком.
	/// </summary>
	public string AudioTrackUrl;

	/// <summary>
	///     Начальный канал (или порт клиента) аудиопотока.
	/// </summary>
	public string AudioRtpChannel;

	/// <summary>
	///     Конечный канал (или порт клиента) аудиопотока.
	/// </summary>
	public string AudioRtcpChannel;

	/// <summary>
	///     Идентификатор сессии.
	/// </summary>
	public string SessionId;

	/// <summary>
	///     Параметры аудио-декодера из SDP пакета.
	/// </summary>
	public byte[] AudioConfigBytes;

	public string RawDescription;

	/// <summary>
	///     Запрошенный тип потока.
	/// </summary>
	public RtspStreamType RequestedStreamType;

	/// <summary>
	///     Реальный тип видеопотока (может отличаться от требуемого при ошибках).
	/// </summary>
	public RtspStreamType ActualStreamType;

	/// <summary>
	///     Значение тайм аута, если задано.
	/// </summary>
	public int SessionTimeout;

	public bool IsPaused;

	public int SequenceNumber;

	/// <summary>
	///     RTSP-авторизация.
	/// </summary>
	public DigestChallenge3 Authorization;

	public string VideoPayloadText;

	/// <summary>
	///     Значение заголовка Content-Base.
	/// </summary>
	public string ContentBase;

	public string ServerName;

	public string ContentType;

	public bool IsEncrypted;

	public bool IsAuthenticated;

	public string Location;

	/// <summary>
	///		Производит инициализацию исходя из ответа на DESCRIBE-запрос.
	/// </summary>
	/// <param name="content">Содержимое ответа.</param>
	/// <returns>True, если инициализация завершилась успешно, и false - в противном случае.</returns>
	public abstract bool ParseSdp(string content, bool option);

	/// <summary>
	///		Производит инициализацию исходя из ответа на SETUP-запрос.
	/// </summary>
	/// <param name="content">Содержимое ответа.</param>
	/// <returns>True, если инициализация завершилась успешно, и false - в противном случае.</returns>
	public abstract bool ParseSetupResponse(string content, bool option);

	/// <summary>
	///		Производит разбор транспортных параметров аудиопотока из ответа на SETUP-запрос.
	/// </summary>
	/// <param name="content">Содержимое ответа.</param>
	/// <returns>True, если инициализация завершилась успешно, и false - в противном случае.</returns>
	public abstract bool ParseTransport(string content, bool option);

	/// <summary>
	///     Тип полезного груза данных видеопакетов RTP.
	/// </summary>
	public int VideoPayloadType = 96;

	/// <summary>
	///     Тип полезного груза данных аудиопакетов RTP.
	/// </summary>
	public int AudioPayloadType = 97;

	/// <summary>
	///     Количество потоков.
	/// </summary>
	public int StreamCount = 1;

	/// <summary>
	///     Существует ли входное видео.
	/// </summary>
	public bool IsVideoEnabled = true;

	public bool HasControlTrack = true;
}

/// <summary>
///     Информация о наименовании сервера и методике шифрования.
/// </summary>
public class DigestChallenge3
{
	/// <summary>
	///     Имя сервера.
	/// </summary>
	public string Realm;

	/// <summary>
	///     Одноразовый код (nonce).
	/// </summary>
	public string Nonce;

	/// <summary>
	///     Опция.
	/// </summary>
	public string Qop;

	public string Opaque;

	/// <summary>
	///     Алгоритм хэширования.
	/// </summary>
	public string Algorithm;

	/// <summary>
	///     Наименование метода.
	/// </summary>
	public string Method;

	/// <summary>
	///		Создает новый экземпляр объекта  <see cref="DigestChallenge3"/> на основе ответа сервера на OPTIONS-запрос.
	/// </summary>
	/// <param name="optionsResponse">Ответ сервера на OPTIONS-запрос.</param>
	/// <param name="method">Наименование метода.</param>
	public DigestChallenge3(string optionsResponse, string method)
	{
		// Both realm and nonce are read from between double quotes.
		Realm = ResponseParser.GetFieldValue(optionsResponse, "realm=", new Char[] { '"' }, new Char[] { '"' });
		Nonce = ResponseParser.GetFieldValue(optionsResponse, "nonce=", new Char[] { '"' }, new Char[] { '"' });
		if (optionsResponse.Contains("qop"))
		{
			// The qop value starts after the opening quote and runs to the closing quote or the
			// next comma. Qop stays null when the response has no "qop" at all.
			Qop = ResponseParser.GetFieldValue(optionsResponse, "qop=", new Char[] { '"' }, new Char[] { '"', ',' });
		}
		// Only realm, nonce, qop and method are filled in. Opaque and Algorithm are not set by
		// this constructor.
		Method = method;
	}
}
