using System;
using System.Linq;
using Gardalor;
using Gardalor.IpDevices.Registration;

public static class MediaStreamRegistrationExtensions
{
    // вспомогательные методы для регистрации видеопотоков (только поддерживаемые)
    private static readonly Gardalor.Config.VideoStreamFormats[] KnownVideoStreamFormats;
    /// <summary>
    /// Streams whose format is not a defined enum value are silently not registered.
    /// </summary>
    public static void RegisterIfKnownFormat(this IPluginHost host, MediaStream_RegInfo info)
    {
        if (KnownVideoStreamFormats.Contains(info.StreamFormat))
            host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// Регистрация медиа функциональности
    /// </summary>
    /// <param name="host"></param>
    /// <param name="deviceTypeGuid">GUID типа устройства</param>
    /// <param name="videoStreamFormats">Список поддерживаемых форматов сжатия видеопотоков</param>
    /// <param name="connectionType">Тип сресвта связи</param>
    /// <param name="streamCapabilities">функциональность передачи мультимедиа потоков устройства</param>
    public static void RegisterMediaStreams(this IPluginHost host, Guid deviceTypeGuid,
        Gardalor.Config.VideoStreamFormats[] videoStreamFormats,
        NetworkConnectionTypes connectionType,
        MediaStream_Capabilities streamCapabilities
        )
    {
        // One registration entry per format, all sharing the same device type, connection type and
        // capabilities.
        foreach (var format in videoStreamFormats)
        {
            var info = new MediaStream_RegInfo
            {
                DeviceTypeGuid = deviceTypeGuid,
                StreamFormat = format,
                ConnectionType = connectionType,
                Capabilities = streamCapabilities
            };
            host.RegisterIfKnownFormat(info);
        }
    }

    static MediaStreamRegistrationExtensions()
    {
        // The known set is every defined value of the enum, so new enum members are accepted
        // automatically.
        KnownVideoStreamFormats = (Gardalor.Config.VideoStreamFormats[])Enum.GetValues(typeof(Gardalor.Config.VideoStreamFormats));
    }

}
