using System;

/// <summary>
/// Класс для выборки нужного маркера кадра.
/// </summary>
public class FrameStartMarkers
{
	/// <summary>
	/// Возвращает массив байтов, соответствующий заданному формату потоковой передачи видео.
	/// </summary>
	/// <param name="vsf">Формат видео потока.</param>
	[Obsolete("Устарело от 21.10.2013. Используй нужный маркер явно. Например, PluginCommon.H264StartMarker", false)]
	public static byte[] GetFrameStartBytes(Gardalor.Config.VideoStreamFormats vsf)
	{
		if (vsf == Gardalor.Config.VideoStreamFormats.JPEG)
		{
			return FrameKinds.JpegStartMarker;
		}
		else if (vsf == Gardalor.Config.VideoStreamFormats.MPEG4)
		{
			return Mpeg4FrameParser.StartCodePrefix;
		}
		else if (vsf == Gardalor.Config.VideoStreamFormats.H264 || vsf == Gardalor.Config.VideoStreamFormats.H265)
		{
			return H264FrameBuilder.StartCode;
		}
		else
		{
			return null;
		}
	}
}
