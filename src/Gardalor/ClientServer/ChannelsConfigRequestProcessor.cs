/*
 * Answers the "config" request with the id and name of every channel from the channels
 * configuration, written as indented UTF-8 XML of a ChannelInfo list. Callers the authorizator
 * does not allow to configure get the text "Access denied" instead. The XML is first built in a
 * memory stream, so its byte length can be set as the response content length before the body is
 * written.
 */
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "config", RequestProcessorType = typeof(ChannelsConfigRequestProcessor))]
[System.Obsolete("Устарело от 11.07.2012. Для совместимости", false)]
internal class ChannelsConfigRequestProcessor : RequestProcessorBase
{
    private readonly IAuthorizator _authorizator;
    private readonly IChannelsConfigReader _channelsConfigReader;

    public ChannelsConfigRequestProcessor(IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
    {
        this._authorizator = authorizator;
        this._channelsConfigReader = channelsConfigReader;
    }

    public override void ProcessRequest()
    {
        if (!this._authorizator.CanConfigure(this.GetAuthInfo()))
        { WriteResponse("Access denied"); return; }

        System.Xml.Serialization.XmlSerializer serializer
            = new System.Xml.Serialization.XmlSerializer(typeof(List<Gardalor.ClientServer.ChannelInfo>));
        List<Gardalor.ClientServer.ChannelInfo> chi = new List<Gardalor.ClientServer.ChannelInfo>();

        foreach (SecChannel channel in this._channelsConfigReader.SecChannels)
        {
            Gardalor.ClientServer.ChannelInfo cif = new Gardalor.ClientServer.ChannelInfo();
            cif.Id = channel.Id;
            cif.Name = channel.Name;
            chi.Add(cif);
        }

        System.Xml.XmlWriterSettings set = new System.Xml.XmlWriterSettings();
        set.Indent = true;
        set.IndentChars = "  ";
        set.NewLineChars = "\r\n";
        set.Encoding = System.Text.Encoding.UTF8;

        // Buffering the whole document is what makes the length known up front. Disposing the
        // writer in the using block flushes it into mes before ToArray runs.
        System.IO.MemoryStream mes = new System.IO.MemoryStream();

        using (System.Xml.XmlWriter wr = System.Xml.XmlWriter.Create(mes, set))
        {
            serializer.Serialize(wr, chi);
        }

        byte[] bytes = mes.ToArray();

        GetResponse().SetContentLength64(bytes.Length);
        GetResponse().GetOutputStream().Write(bytes, 0, bytes.Length);
    }
}

namespace Gardalor.ClientServer
{
    /// <summary>
    /// XmlSerializer writes these public fields as the Id and Name elements of each list item.
    /// </summary>
    [System.Serializable]
    [System.Obsolete("Устарело от 11.07.2012. Для совместимости", false)]
    [System.AlarusSerializable]
    public class ChannelInfo
    {
        public System.Guid Id;
        public string Name;
    }
}
