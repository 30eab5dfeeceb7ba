/*
 * Answers an authorized configuration request with the list of configured channels as indented
 * UTF-8 XML. After the permission check, each channel from the config reader is reduced to its Id
 * and Name. The list is then serialized into memory and the bytes are written to the response.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using Gardalor.ClientServer;
using Gardalor.Config;

[Obsolete("Устарело от 11.07.2012. Для совместимости")]
[RawRequestProcessorRegInfo( RequestName="config", RequestProcessorType=typeof(ConfigRequestProcessor), NeedAuth=true)]
class ConfigRequestProcessor : RequestProcessorBase
{
	private readonly IAuthorizator _authorizator;
	private readonly IChannelsConfigReader _channelsConfigReader;
	public ConfigRequestProcessor(IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
	{
		_authorizator = authorizator;
		_channelsConfigReader = channelsConfigReader;
	}
	public override void ProcessRequest ()
	{
		// A user without configure rights gets the error, and nothing else is written.
		if (!_authorizator.CanConfigure( User ) )
		{
			ErrorOccured("Access denied");
			return;
		}

		XmlSerializer serializer = new XmlSerializer( typeof( List<ChannelInfo> ) );
		List<ChannelInfo> d = new List<ChannelInfo>();
			foreach (SecChannel  ch in _channelsConfigReader.SecChannels)
		{
			ChannelInfo info = new ChannelInfo();
			info.Id = ch.Id;
				info.Name = ch.Name;
			d.Add( info );
		}
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		settings.IndentChars = "  ";
		settings.NewLineChars = "\r\n";
		settings.Encoding = Encoding.UTF8;
		
		// Serializing into memory first gives the exact byte count, so ContentLength64 can be set
		// before the body is written.
		MemoryStream memStream = new MemoryStream();
		using(XmlWriter writer = XmlWriter.Create(memStream, settings)) {
			serializer.Serialize( writer, d );
		}

		byte[] memByte = memStream.ToArray();
		HttpResponse.ContentLength64 = memByte.Length;
		HttpResponse.OutputStream.Write(memByte, 0, memByte.Length);							
	}
}
