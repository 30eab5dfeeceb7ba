/*
 * Parses RTSP server replies into state held on the base class, and gathers or splits RTP payload
 * bytes. ParseDescription turns line breaks into '%' and then narrows the reply step by step,
 * cutting it at each media section in turn (video, then audio, then metadata). From each section
 * it reads the payload type, track name and control URL, then sets MediaFlags and
 * ResultStreamType2 from what it found. The three transport parsers read the interleaved or
 * client_port channel pair and the client and server ports from a SETUP reply into separate field
 * sets. RtpFrameBuffer collects chunks until a last chunk arrives, and its static splitters cut a
 * byte buffer at each delimiter that ByteSearch.IndexOf2 finds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Basic.Deprecated;
using Core = MideDor.DevCon.Obdalix.Basic.RTP.Core;

#region RTSP Full Response 


public class RtspSdpParser4 : RtspParserBase5
{
	#region Public Parsers

	public override bool ParseDescription(string message, bool flag)
	{
		// Начало работы функции 

		var response = (string)message.Clone();
		// Both CR and LF become '%', so the end-char sets below can use '%' for any line end; a
		// CRLF pair becomes "%%".
		response = response.Replace("\r", "%");
		response = response.Replace("\n", "%");
		string SDPDataSize, SDPDataSizeAudio, SDPDataSizeMetadata;

		// Устанавливаем значение SDPBaseUrl 

		var contentBase = FieldParser.GetFieldValue(response, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
		// ContentBase3 is only overwritten when a value was found, so a base URL from an earlier
		// reply survives a reply without Content-Base.
		if (!string.IsNullOrEmpty(contentBase))
		{
			ContentBase3 = contentBase;
		}

		// Ищем позицию информации о видеоданных

		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
		// The pattern allows one optional whitespace character on each side of '=', so "m=video",
		// "m =video" and "m= video" all match.
		var match = regex.Match(response);
		// With an empty end set, the returned text replaces response, so every later lookup in
		// this method only sees what follows the video media line.
		response = FieldParser.GetFieldValue(response, match.Value, new char[] { ' ' }, new char[] { });

		// Устанавливаем Control payload type

		StaticPayloadType = FieldParser.GetFieldValue(response, "0", new char[] { ' ' }, new char[] { ' ' });

		// Парсим payload type для разделения последовательности видеоинформации

		SDPDataSize = FieldParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
		// A missing video payload type ends the parse with false; int.Parse throws if the text
		// found is not a plain integer.
		if (!string.IsNullOrEmpty(SDPDataSize))
		{
			VideoPayloadType2 = int.Parse(SDPDataSize);
		}
		else
		{
			return false;
		}

		// Парсим данные о видеотреке

		if (UseTrackIds)
		{
			// The lookup key stops at "trac" and uses 'k' as its start character, so the word
			// "track" is put back in front of the returned value.
			VideoTrackUrl = "track" + FieldParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });
		}

		// Парсим данные о video control url

		VideoControlUrl2 = FieldParser.GetFieldValue(response, "control", new char[] { ':' }, new char[] { '%' });
		// Only a value containing "rtsp" is kept; any other control value, such as a relative one,
		// becomes an empty string.
		VideoControlUrl2 = VideoControlUrl2.Contains("rtsp") ? VideoControlUrl2 : "";

		// Проверка наличии аудио в SDP

		MediaFlags.Clear();
		if (StreamType == Core.RtspStreamType.AudioOnly || StreamType == Core.RtspStreamType.VideoAndAudio || StreamType == Core.RtspStreamType.VideoaAndAudioAndMetadata)
		{
			// Ищем позицию информации об аудиоданных 

			regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
			// The search runs on the text already cut after the video line, so only an audio
			// section placed after the video section is found.
			match = regex.Match(response);
			response = FieldParser.GetFieldValue(response, match.Value, new char[] { ' ' }, new char[] { });

			// Парсим payload type для разделения последовательности аудиоинформации

			SDPDataSizeAudio = FieldParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
			if (!string.IsNullOrEmpty(SDPDataSizeAudio))
			{
				AudioPayloadType2 = int.Parse(SDPDataSizeAudio);

				// Парсим данные об аудиотреке

				if (UseTrackIds)
				{
					AudioTrackUrl = "track" + FieldParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });
				}

				// Парсим данные об audio control url

				AudioControlUrl2 = FieldParser.GetFieldValue(response, "control", new char[] { ':' }, new char[] { '%' });
				AudioControlUrl2 = AudioControlUrl2.Contains("rtsp") ? AudioControlUrl2 : "";

				// Узнаем формат, в котором кодируется аудио и определяем информацию для декодирования в массив байт. В зависимости от типа кодирования записываем: длину строки формата аудио, 
				// строку формата, вспомогательные параметры(при кодировании G.711, G.722.1 - это может быть пустая строка, при кодировании Mpeg4 ISO 14496-3 - строка с AudioConfig)

				var m_SDPLowerCase = response.ToLower();
				var rtpMapInfo = FieldParser.GetFieldValue(m_SDPLowerCase, "rtpmap", new char[] { ' ' }, new char[] { '/' });
				var memoryStream = new System.IO.MemoryStream();
				var writer = new System.IO.BinaryWriter(memoryStream);
				var formatName = string.Empty;
				// The config blob is a 4-byte little-endian length from BinaryWriter.Write(int),
				// then the format name in UTF-8, then any extra parameter bytes with no length
				// prefix; for G711 that is the length 4 followed by 4 name bytes, 8 bytes in all.
				if (rtpMapInfo.Contains("mpeg"))
				{
					formatName = EncodingFormats.Mpeg4.ToString();
					var mode = FieldParser.GetFieldValue(m_SDPLowerCase, "mode", new char[] { ';' }, new char[] { '%' });
					// The char count is written as the byte count, which matches here because
					// every enum name used is ASCII.
					writer.Write(formatName.Length);
					writer.Write(Encoding.UTF8.GetBytes(formatName));
					writer.Write(Encoding.UTF8.GetBytes(mode));
				}
				else if (rtpMapInfo.Contains("726"))
				{
					formatName = EncodingFormats.G722_1.ToString();
					var bitrate = FieldParser.GetFieldValue(m_SDPLowerCase, "726", new char[] { '-' }, new char[] { '/' });
					writer.Write(formatName.Length);
					writer.Write(Encoding.UTF8.GetBytes(formatName));
					writer.Write(Encoding.UTF8.GetBytes(bitrate));
				}
				else if (rtpMapInfo.Contains("amr"))
				{
					formatName = EncodingFormats._46330_AMR.ToString();
					writer.Write(formatName.Length);
					writer.Write(Encoding.UTF8.GetBytes(formatName));
				}
				else
				{
					formatName = EncodingFormats.G711.ToString();
					writer.Write(formatName.Length);
					writer.Write(Encoding.UTF8.GetBytes(formatName));
				}
				// The stream is rewound and copied into a fresh array sized to its full length
				// before both writer and stream are closed.
				AudioSpecificConfig = new byte[memoryStream.Length];
				memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
				memoryStream.Read(AudioSpecificConfig, 0, (int)memoryStream.Length);
				writer.Close();
				memoryStream.Close();
				MediaFlags.HasAudio = true;
			}
			else
			{
				MediaFlags.HasAudio = false;
				// A missing audio payload type is only logged; the method goes on and can still
				// return true.
				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}
		}



		// Проверка наличии метадаты в SDP

		if (StreamType == Core.RtspStreamType.MetadataOnly || StreamType == Core.RtspStreamType.VideoAndMetadata || StreamType == Core.RtspStreamType.VideoaAndAudioAndMetadata)
		{
			// Ищем позицию информации о метаданных

			regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
			match = regex.Match(response);
			response = FieldParser.GetFieldValue(response, match.Value, new char[] { ' ' }, new char[] { });
			response = FieldParser.GetFieldValue(response, "m=", new char[] { ' ' }, new char[] { });

			// Парсим payload type для метаданных

			SDPDataSizeMetadata = FieldParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
			// As with audio, a missing payload type only clears HasMetadata and logs; the parse
			// still succeeds.
			if (!string.IsNullOrEmpty(SDPDataSizeMetadata))
			{
				MetadataPayloadType = int.Parse(SDPDataSizeMetadata);

				// Парсим данные об метадата-треке

				if (UseTrackIds)
				{
					MetadataTrackUrl = "track" + FieldParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[] { '%', '?' });
				}

				// Парсим данные об метадата control url

				MetadataControlUrl2 = FieldParser.GetFieldValue(response, "control", new char[] { ':' }, new char[] { '%' });
				MetadataControlUrl2 = MetadataControlUrl2.Contains("rtsp") ? MetadataControlUrl2 : "";

				MediaFlags.HasMetadata = true;
			}
			else
			{
				MediaFlags.HasMetadata = false;
				Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
			}
		}

		// Если стрим только видео

		if (StreamType == Core.RtspStreamType.VideoOnly)
		{
			MediaFlags.HasAudio = false;
			MediaFlags.HasMetadata = false;
		}

		// Для удобства записываем общую характеристику состава данных

		if (MediaFlags.HasMetadata && MediaFlags.HasAudio)
		{
			ResultStreamType2 = Core.RtspStreamType.VideoaAndAudioAndMetadata;
		}
		else if (MediaFlags.HasMetadata && !MediaFlags.HasAudio)
		{
			ResultStreamType2 = Core.RtspStreamType.VideoAndMetadata;
		}
		else if (!MediaFlags.HasMetadata && MediaFlags.HasAudio)
		{
			ResultStreamType2 = Core.RtspStreamType.VideoAndAudio;
		}
		else if (!MediaFlags.HasMetadata && !MediaFlags.HasAudio)
		{
			ResultStreamType2 = Core.RtspStreamType.VideoOnly;
		}
		return true;
	}

	public override bool ParseSessionHeader(string message, bool flag)
	{
		// Проверяем таймаут ответа сервера на запросы

		var timeout = FieldParser.GetFieldValue(message, "timeout", new char[] { '=' }, new char[] { });
		if (string.IsNullOrEmpty(timeout))
		{
			// Without a timeout parameter, the session timeout defaults to 15.
			TimeoutSeconds = 15;
		}
		else
		{
			TimeoutSeconds = int.Parse(timeout);
		}

		// Парсим информацию о сессии

		SessionId2 = FieldParser.GetFieldValue(message, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
		// A missing Session value fails the parse, but TimeoutSeconds has already been set by
		// then.
		if (string.IsNullOrEmpty(SessionId2))
		{
			return false;
		}

		// Парсим информацию о RTP over TCP

		InterleavedFirst = FieldParser.GetFieldValue(message, "interleaved", new char[] { '=' }, new char[] { '-' });
		// The interleaved channel pair is preferred; the client_port pair is the fallback, and the
		// parse fails only when both are missing.
		if (string.IsNullOrEmpty(InterleavedFirst))
		{
			InterleavedFirst = FieldParser.GetFieldValue(message, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(InterleavedFirst))
			{
				return false;
			}
		}
		// The second number of the pair is read after '-' up to ';' or a line end, so
		// "interleaved=0-1;" would give "0" and "1".
		InterleavedSecond = FieldParser.GetFieldValue(message, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(InterleavedSecond))
		{
			InterleavedSecond = FieldParser.GetFieldValue(message, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(InterleavedSecond))
			{
				return false;
			}
		}

		// Парсим информацию о портах ресурса

		var port = FieldParser.GetFieldValue(message, "client_port", new char[] { '=' }, new char[] { '-' });
		// Each port is parsed on its own; a missing port leaves its previous value unchanged, and
		// text that is not a number makes int.Parse throw.
		if (!string.IsNullOrEmpty(port))
		{
			ClientRtpPort = int.Parse(port);
		}
		port = FieldParser.GetFieldValue(message, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			ClientRtcpPort = int.Parse(port);
		}
		port = FieldParser.GetFieldValue(message, "server_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			ServerRtpPort = int.Parse(port);
		}
		port = FieldParser.GetFieldValue(message, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			ServerRtcpPort = int.Parse(port);
		}

		return true;
	}

	/// <summary>
	/// Uses the same channel and port rules as ParseSessionHeader but writes them to the A channel
	/// fields and the Fallback ports, and reads neither timeout nor session.
	/// </summary>
	public override bool ParseTransportPorts(string message, bool flag)
	{
		// Парсим информацию о RTP over TCP

		ChannelStartA = FieldParser.GetFieldValue(message, "interleaved", new char[] { '=' }, new char[] { '-' });
		if (string.IsNullOrEmpty(ChannelStartA))
		{
			ChannelStartA = FieldParser.GetFieldValue(message, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(ChannelStartA))
			{
				return false;
			}
		}
		ChannelEndA = FieldParser.GetFieldValue(message, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(ChannelEndA))
		{
			ChannelEndA = FieldParser.GetFieldValue(message, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(ChannelEndA))
			{
				return false;
			}
		}

		// Парсим информацию о портах ресурса

		var port = FieldParser.GetFieldValue(message, "client_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			ClientRtpPortFallback = int.Parse(port);
		}
		port = FieldParser.GetFieldValue(message, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			ClientRtcpPortFallback = int.Parse(port);
		}
		port = FieldParser.GetFieldValue(message, "server_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			ServerRtpPortFallback = int.Parse(port);
		}
		port = FieldParser.GetFieldValue(message, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			ServerRtcpPortFallback = int.Parse(port);
		}

		return true;
	}

	/// <summary>
	/// Reads only the channel pair, interleaved first and then client_port, into the B fields; it
	/// fails when neither gives both numbers.
	/// </summary>
	public override bool ParseInterleavedChannels(string message, bool flag)
	{
		// Парсим информацию о RTP over TCP

		ChannelStartB = FieldParser.GetFieldValue(message, "interleaved", new char[] { '=' }, new char[] { '-' });
		if (string.IsNullOrEmpty(ChannelStartB))
		{
			ChannelStartB = FieldParser.GetFieldValue(message, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(ChannelStartB))
			{
				return false;
			}
		}
		ChannelEndB = FieldParser.GetFieldValue(message, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(ChannelEndB))
		{
			ChannelEndB = FieldParser.GetFieldValue(message, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(ChannelEndB))
			{
				return false;
			}
		}
		return true;
	}

	#endregion
}
#endregion

#region Helper For Wready Packets 


/// <summary>
/// Collects payload chunks across calls and joins them into one array when a chunk is marked last;
/// it also provides static helpers that cut a buffer into delimiter-led pieces.
/// </summary>
public class RtpFrameBuffer
{
	private const long MaxBufferSize = 41943040L;

	/// <summary>
	/// Running byte total of all stored chunks, kept in step with chunks and reset together with
	/// it.
	/// </summary>
	private long totalLength = 0L;

	/// <summary>
	/// Stores the caller's arrays themselves, so a caller must not reuse an array before the chunk
	/// marked last is passed in.
	/// </summary>
	private List<byte[]> chunks = new List<byte[]>();

	public void Clear()
	{
		chunks.Clear();
		totalLength = 0L;
	}

	public byte[] Append(byte[] data, bool isLast)
	{
		// Null input is ignored and returns null without touching the stored chunks.
		if (data == null)
		{
			return null;
		}
		chunks.Add(data);
		totalLength += data.Length;
		// For example, chunks of 3 and 2 bytes followed by a last chunk of 5 bytes return one
		// 10-byte array in arrival order, and the buffer is emptied.
		if (isLast)
		{
			byte[] array = new byte[totalLength];
			int num = 0;
			foreach (byte[] item in chunks)
			{
				Buffer.BlockCopy(item, 0, array, num, item.Length);
				num += item.Length;
			}
			Clear();
			return array;
		}
		// The size check only runs for chunks that are not last; once the total passes 41943040
		// bytes, all stored data is dropped and collection starts again.
		if (totalLength > 41943040)
		{
			Clear();
		}
		return null;
	}

	/// <summary>
	/// Each piece starts at a delimiter and runs to the next one or to the end of the buffer; any
	/// bytes before the first delimiter are never returned.
	/// </summary>
	public static List<byte[]> SplitFramesAtMarker(byte[] buffer, byte[] delimiter)
	{
		var list = new List<byte[]>(4);
		if (buffer == null || delimiter == null || buffer.Length < 1 || delimiter.Length < 1)
		{
			return list;
		}
		for (int num = ByteSearch.IndexOf2(buffer, delimiter, 0, buffer.Length); num >= 0; num = ByteSearch.IndexOf2(buffer, delimiter, num + delimiter.Length, buffer.Length - num - delimiter.Length))
		{
			if (num + delimiter.Length > buffer.Length)
			{
				break;
			}
			// When the byte right after a delimiter is 182, everything from that delimiter to the
			// end of the buffer becomes the final piece and splitting stops.
			if (num + delimiter.Length < buffer.Length && buffer[num + delimiter.Length] == 182)
			{
				byte[] array = new byte[buffer.Length - num];
				Buffer.BlockCopy(buffer, num, array, 0, array.Length);
				list.Add(array);
				break;
			}
			// The same search as the loop step, so the next loop pass starts at num2; num2 can
			// never be 0, because the search begins after the current delimiter.
			int num2 = ByteSearch.IndexOf2(buffer, delimiter, num + delimiter.Length, buffer.Length - num - delimiter.Length);
			if (num2 > 0)
			{
				// For example, in a 5-byte buffer with a one-byte delimiter at 0 and 3, the pieces
				// are bytes 0 to 2 and bytes 3 to 4.
				byte[] array2 = new byte[num2 - num];
				Buffer.BlockCopy(buffer, num, array2, 0, array2.Length);
				list.Add(array2);
				continue;
			}
			byte[] array3 = new byte[buffer.Length - num];
			Buffer.BlockCopy(buffer, num, array3, 0, array3.Length);
			list.Add(array3);
		}
		return list;
	}

	/// <summary>
	/// Cuts the buffer the same way as SplitFramesAtMarker, but without the 182 check, so it always
	/// runs to the last delimiter.
	/// </summary>
	public static List<byte[]> SplitByDelimiter(byte[] buffer, byte[] delimiter)
	{
		var list = new List<byte[]>(4);
		if (buffer == null || delimiter == null || buffer.Length < 1 || delimiter.Length < 1)
		{
			return list;
		}
		for (int num = ByteSearch.IndexOf2(buffer, delimiter, 0, buffer.Length); num >= 0; num = ByteSearch.IndexOf2(buffer, delimiter, num + delimiter.Length, buffer.Length - num - delimiter.Length))
		{
			if (num + delimiter.Length > buffer.Length)
			{
				break;
			}
			int num2 = ByteSearch.IndexOf2(buffer, delimiter, num + delimiter.Length, buffer.Length - num - delimiter.Length);
			if (num2 > 0)
			{
				byte[] array = new byte[num2 - num];
				Buffer.BlockCopy(buffer, num, array, 0, array.Length);
				list.Add(array);
				continue;
			}
			// When the only delimiter is at the very start, the buffer itself goes into the list
			// uncopied, so that piece shares memory with the caller's array.
			if (num == 0)
			{
				list.Add(buffer);
				continue;
			}
			byte[] array2 = new byte[buffer.Length - num];
			Buffer.BlockCopy(buffer, num, array2, 0, array2.Length);
			list.Add(array2);
		}
		return list;
	}

	/// <summary>
	/// Pieces are cut as in SplitByDelimiter, but every piece is one byte longer, with its first
	/// byte left at zero and the data starting at index 1.
	/// </summary>
	public static List<byte[]> SplitByDelimiterWithPrefix(byte[] buffer, byte[] delimiter)
	{
		var list = new List<byte[]>(4);
		if (buffer == null || delimiter == null || buffer.Length < 1 || delimiter.Length < 1)
		{
			return list;
		}
		for (int num = ByteSearch.IndexOf2(buffer, delimiter, 0, buffer.Length); num >= 0; num = ByteSearch.IndexOf2(buffer, delimiter, num + delimiter.Length, buffer.Length - num - delimiter.Length))
		{
			if (num + delimiter.Length > buffer.Length)
			{
				break;
			}
			int num2 = ByteSearch.IndexOf2(buffer, delimiter, num + delimiter.Length, buffer.Length - num - delimiter.Length);
			if (num2 > 0)
			{
				// With delimiters at 0 and 3 in a 5-byte buffer, this gives a 4-byte and a 3-byte
				// array, each led by a zero byte.
				byte[] array = new byte[num2 - num + 1];
				Buffer.BlockCopy(buffer, num, array, 1, array.Length - 1);
				list.Add(array);
				continue;
			}
			byte[] array2 = new byte[buffer.Length - num + 1];
			Buffer.BlockCopy(buffer, num, array2, 1, array2.Length - 1);
			list.Add(array2);
		}
		return list;
	}
}
#endregion
