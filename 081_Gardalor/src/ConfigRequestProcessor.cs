/*
 * Answers the "config" request with the ids and names of the configured video channels as an
 * indented XML list, provided the caller may configure the system. Run refuses with an
 * access-denied reply when that check fails. Otherwise it copies each SecChannel into a
 * ChannelInfo, serializes the list into an in-memory buffer and writes the bytes with an exact
 * content length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Gardalor.Config;
using Gardalor.ClientServer;

/// <summary>
/// Отдаёт список видеоканалов в формате XML для сервиса старого формата
/// </summary>
[Obsolete("Устарело от 11.07.2012. Для совместимости")]
[RawRequestProcessorRegInfoAttribute(RequestName = "config", RequestProcessorType = typeof(ConfigRequestProcessor),
    NeedAuth = true)]
internal class ConfigRequestProcessor : RequestProcessorBase
{
    private readonly IAuthorizator _authorizator;
    private readonly IChannelsConfigReader _channelsConfigReader;

    /// <summary>
    /// Конструктор обработчика запроса списка видеоканалов
    /// </summary>
    /// <param name="authorizator">Компонент авторизации пользователей</param>
    /// <param name="channelsConfigReader">Получатель информации о видеоканалах из системной конфигурации</param>
    public ConfigRequestProcessor(IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
    {
        _authorizator = authorizator;
        _channelsConfigReader = channelsConfigReader;
    }

    /// <summary>
    /// Выполняет запрос списка видеоканалов
    /// </summary>
    public override void Run()
    {
        // The permission check comes first, so an unauthorized caller receives no channel data at
        // all.
        if (!_authorizator.CanConfigure(ChannelAccessContext))
        {
            SendAccessDenied("Access denied");
            return;
        }

        var serializer = new XmlSerializer(typeof(List<ChannelInfo>));
        var channels = new List<ChannelInfo>();

        foreach (SecChannel channel in _channelsConfigReader.SecChannels)
        {
            channels.Add(new ChannelInfo { Id = channel.Id, Name = channel.Name });
        }

        var settings = new XmlWriterSettings
        {
            Indent = true,
            IndentChars = "  ",
            NewLineChars = "\r\n",
            Encoding = Encoding.UTF8
        };

        var stream = new MemoryStream();
        // The writer must be disposed before ToArray so that its buffered output and closing tags
        // reach the stream; reading earlier could give truncated XML.
        using (var writer = XmlWriter.Create(stream, settings))
        {
            serializer.Serialize(writer, channels);
        }

        byte[] data = stream.ToArray();
        // The length is set from the complete buffer before any byte is written, which is why the
        // document is built in memory rather than streamed.
        HttpResponse.ContentLength64 = data.Length;
        HttpResponse.OutputStream.Write(data, 0, data.Length);
    }
}
