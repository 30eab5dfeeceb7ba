/*
 * Builds the relative HTTP path for a stream from the video format, stream type and sound flag.
 * For example, H264 with a non-Hd type and sound on gives "/ipcam/avccif.cgi?audiostream=1". Any
 * other format throws NotSupportedException.
 */
using Gardalor;
using Gardalor.Config;
using System;

internal static class MediaPathBuilder3
{
    // возвращает относительный путь для получения видеопотока
    public static string ConstructMediaPath(VideoStreamFormats videoFormat, StreamTypes streamType, bool isSoundOn)
    {
        string path;
        switch (videoFormat)
        {
            case VideoStreamFormats.H264:
                // Any stream type other than Hd selects the cif path.
                path = streamType == StreamTypes.Hd ? "/ipcam/avc.cgi" : "/ipcam/avccif.cgi";
                break;
            case VideoStreamFormats.MPEG4:
                path = streamType == StreamTypes.Hd ? "/ipcam/mpeg4.cgi" : "/ipcam/mpeg4cif.cgi";
                break;
            case VideoStreamFormats.Mjpeg:
                // MJPEG has a single path whatever the stream type.
                path = "/ipcam/mjpeg.cgi";
                break;
            default:
                throw new NotSupportedException("Неизвестный формат видео {3BA7F9B3-FCDC-487A-B1FD-C1C2944FAA29}");
        }
        // The audio query is appended after the format is chosen, so it applies to all three
        // formats.
        if (isSoundOn)
            path += "?audiostream=1";

        return path;
    }

}
