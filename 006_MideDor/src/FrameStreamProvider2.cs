using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// Камера Midedor
/// </summary>
class FrameStreamProvider2 : HttpMediaStreamProviderBase
{
    public FrameStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
	: base(conParams, subParams)
    {
        // G.711 decoder that receives audio packets when sound is on.
        settings = new G711UCodec();
    }

    // возвращает относительный путь для получения видеопотока
    protected override string GetMediaPath()
    {
        return MediaPathBuilder3.ConstructMediaPath(subParams.StreamFormat, subParams.StreamType, conParams.IsSoundOn);
    }

    // указанные типы RTSP-пакетов ТРЕБУЮТ обработки
    protected override void ProcessChunk(ByteDataChunk nextData, string contentType, Dictionary<string, string> rtspHeader)
    {
        // Matching is by substring, so any content type containing "image" goes to frame
        // extraction.
        if (contentType.Contains("image"))
        {
            // в случае видеопотока, отправляем пакет для обработки RTP и выделения кадра
            videoSource.Submit(nextData, true, videoCodec);
        }
        else if (conParams.IsSoundOn && contentType.Contains("audio"))
        {
           // в случае аудиопотока,отправляем пакет для обработки RTP с выделением аудиопотока
            soundSource.PushPayload(nextData, settings);
        }
    }
}
