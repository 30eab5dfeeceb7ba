using Gardalor;

namespace Gardalor.ClientServer.RawProcessors;

/// <summary>
/// кадр
/// </summary>
public class MediaFrame
{
    /// <summary>
    /// данные кадра
    /// </summary>
    public ReusableArray<byte> Payload;

    /// <summary>
    /// Метка времени кадра.
    /// </summary>
    public System.DateTime Timestamp;

    public bool IsKeyFrame;

    public System.Guid SourceId;

    public bool? IsSynchronized;

    /// <summary>
    /// данные о типе передачи кадра
    /// </summary>
    public string ContentType;

    public byte[] CodecInitData;

    /// <summary>
    /// Кадр это изображение JPEG или I-кадр
    /// </summary>
    public bool IsImageOrIFrame()
    {
        return this.ContentType != null &&
            (this.ContentType == "image/jpeg" || this.ContentType.Contains("I-frame"));
    }

    /// <summary>
    /// Кадр это кадр со звуковой дорожкой
    /// </summary>
    public bool IsAudio()
    {
        return this.ContentType != null && this.ContentType.ToLowerInvariant().Contains("audio");
    }

    /// <summary>
    /// Кадр это видеокадр в формате MJPEG
    /// </summary>
    public bool IsJpeg()
    {
        return this.ContentType != null && this.ContentType.ToLowerInvariant() == "image/jpeg";
    }

    /// <summary>
    /// Кадр это видеокадр или кадр в мжпег
    /// </summary>
    /// <returns></returns>
    public bool IsVideoOrJpeg()
    {
        return this.ContentType != null && (this.ContentType.ToLowerInvariant().Contains("video") || this.IsJpeg());
    }

    /// <summary>
    /// Является ли фрейм аудио или видео
    /// </summary>
    /// <returns></returns>
    public bool IsMedia()
    {
        return this.ContentType != null && 
            (this.ContentType.ToLowerInvariant().Contains("audio") || 
            this.ContentType.ToLowerInvariant().Contains("video") || 
            this.ContentType.ToLowerInvariant() == "image/jpeg");
    }
}
