using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// Камера Midedor
/// </summary>
class FrameStreamProvider2 : _F1lqIdVDhosMac8W8x591B6WxNy
{
    public FrameStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
	: base(conParams, subParams)
    {
        // G.711 decoder that receives audio packets when sound is on.
        audioBuffer = new G711UCodec();
    }

    // возвращает относительный путь для получения видеопотока
    protected override string _Wo9D6XDf3P2ISebiqIAvkINo2SkA()
    {
        return MediaPathBuilder3.ConstructMediaPath(subParams.StreamFormat, subParams.StreamType, conParams.IsSoundOn);
    }

    // указанные типы RTSP-пакетов ТРЕБУЮТ обработки
    protected override void HandleChunk(ByteDataChunk nextData, string contentType, Dictionary<string, string> rtspHeader)
    {
        // Matching is by substring, so any content type containing "image" goes to frame
        // extraction.
        if (contentType.Contains("image"))
        {
            // в случае видеопотока, отправляем пакет для обработки RTP и выделения кадра
            FrameDispatcher2._BRlI5dtpZS0Ezdab7msWVDdxtQb(nextData, true, _N3rbbwqSvlBgQ0Ra0QafE9850hV);
        }
        else if (conParams.IsSoundOn && contentType.Contains("audio"))
        {
           // в случае аудиопотока,отправляем пакет для обработки RTP с выделением аудиопотока
            AudioChunkHandler._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(nextData, audioBuffer);
        }
    }
}
