using System;
using System.Net;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class PsiaChannelManager
{
	// Name of param-list element in PSIA response with channels list
	private const string Channels = "/PSIA/Streaming/channels";
	// Name of param-list element in PSIA response with video width/height parameters
	private const string PSIA_VideoCapabilities = "/capabilities";
	// String for Rtp-TCP transmission
	private const string RtpTcp = "RTP/TCP";
	// Path to element in PSIA response for setting Rtp/Tcp mode
	private const string PathToRtpElem = "./psia:Transport/psia:Unicast/psia:rtpTransportType";

	private readonly List<ChannelRecord> _psiaChanelsList;
	private readonly string URI;
	private readonly NetworkCredential _networkCredential;
	private readonly Gardalor.StreamTypes _streamTypes;

    private ChannelRecord ActualChannel;

	/// <summary>
	/// Rtsp port of the selected channel
	/// </summary>
	public int RtspPort{
		get{
            if (ActualChannel == null)
            {
                Logger.Error("{263ECAC3-D199-4D04-87CF-47A87828E973}");
                return 554;
            }
            return ActualChannel.Channel;
		}
	}

	/// <summary>
	/// Url extension of the selected channel
	/// </summary>
	public string UrlExtension{
		get{
            if (ActualChannel == null)
            {
                Logger.Error("{1853AF9B-2FCF-42AC-B3A4-4C5545CD3D94}");
                return null;
            }
			return ActualChannel.Password;
		}
	}
	
	public PsiaChannelManager (Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.StreamTypes selectedStreamType) {
		URI = conParams.Address;
		_networkCredential = new NetworkCredential (conParams.Login, conParams.Password);
		_psiaChanelsList = new List<ChannelRecord> ();
		_streamTypes = selectedStreamType;
	}
	// Set up PSIA channels on camera to work correctly
	public void LoadChannels(){
		// Clear list from repeated channels
		_psiaChanelsList.Clear ();
		// set up URI for channels list. 
		var channelsUri = "http://" + URI + Channels;
		// get channels list document
		var channelsListDocument = GetXmlAsync(channelsUri);
		if (channelsListDocument == null)
			throw new Basic.Device.CameraService.SubStreamException("Failed to get the list of PSIA channels of the device");

		var nsmgr = new XmlNamespaceManager(channelsListDocument.NameTable);
		nsmgr.AddNamespace("psia", channelsListDocument.DocumentElement.NamespaceURI);
		foreach (XmlElement node in channelsListDocument.DocumentElement) {
			var idNode = node.SelectSingleNode ("./psia:id",nsmgr);
			// Set up port number of stream
			var portNumberNode = node.SelectSingleNode("./psia:Transport/psia:rtspPortNo",nsmgr);
			var portNumber = int.Parse(portNumberNode.InnerText);
			// Fill elements of psiaChannel for convenient
			var psiaChannel = new ChannelRecord{
			    Address = idNode.InnerText,
			    Channel = portNumber
			};
		    // Set up url extension for psiaChannel
			// Types of streams: HighQualityStream = 0, SecondaryQualityStream = 1
			psiaChannel.Password = $"/PSIA/Streaming/channels/{psiaChannel.Address}";
			// Find transport of channel in document
			var nodeTransport = node.SelectSingleNode(PathToRtpElem,nsmgr);
			psiaChannel.UserName = nodeTransport != null ? nodeTransport.InnerText : string.Empty;
			_psiaChanelsList.Add (psiaChannel);
		}

		if (_psiaChanelsList.Count == 0) {
			throw new Basic.Device.CameraService.SubStreamException("There are no PSIA channels on the device. {24168108-077B-4C11-8770-C10DC8626905}");
		}

		if (_streamTypes == Gardalor.StreamTypes.Main) {
			ActualChannel = _psiaChanelsList [0];
		} else if (_streamTypes == Gardalor.StreamTypes.Alternative) {
			if (_psiaChanelsList.Count < 2) {
				throw new Basic.Device.CameraService.SubStreamException("There is no PSIA channel for alternative flow{6C472507-C447-4EE9-9746-606847EF13DF}}");
			}
			ActualChannel = _psiaChanelsList [1]; 
		}

		if (!EnableRtpTCPOnPSIAChannel (ActualChannel)) {
			throw new Basic.Device.CameraService.SubStreamException("Failed to configure the RTP transport PSIA channel {462BD388-A997-44FD-B1A6-879028B16E2C}");
		}
	}

	/// <summary>
	/// Clear and restore some variables
	/// </summary>
	public void ResetSelection(){
	    ActualChannel = null;
		_psiaChanelsList.Clear ();
	}
	/// <summary>
	/// PUT-query for channel to let PSIA stream via RTP.
	/// </summary>
	/// <param name="uri">Queried uri</param>
	/// <param name="doc">Body of request</param>
	/// <returns></returns>
	private XmlDocument PutXmlAsync(string uri,XmlDocument doc){
		try {
			Logger.Log ("Sending Put-request: XML with camera settings");
            var content = CameraHttpClient3.PutLines(_networkCredential, uri, doc.OuterXml, "application/xml", Encoding.UTF8);
			Logger.Log("Put-query result: " + string.Join(Environment.NewLine, content));
			var responseDocument = new XmlDocument();
			responseDocument.XmlResolver = null;
			responseDocument.LoadXml (content[0]);
			return responseDocument;
		}
		catch(Exception e){
			Logger.Log ("Error sending Put-request: " + e.Message);
			return null;
		}
	}
	// Set up current PSIA Channel transmission via RTP
	private bool EnableRtpTCPOnPSIAChannel(ChannelRecord channel){
		if (channel.UserName.Equals (RtpTcp))
			return true;
		var uri ="http://"+ URI + channel.Password + PSIA_VideoCapabilities;
		var responseDocument = GetXmlAsync (uri);
		if (responseDocument == null)
			return false;
		var nsmgr = new XmlNamespaceManager(responseDocument.NameTable);
		nsmgr.AddNamespace("psia", responseDocument.DocumentElement.NamespaceURI);
		var node = responseDocument.DocumentElement.SelectSingleNode (PathToRtpElem, nsmgr);
		if (node == null)
			return false;
		var attribs = node.Attributes;
		if (attribs.Count == 0) 
			return false;
		// if device doesn't consist "RTP/TCP" format it is no possibility to transmit video via RTP
		bool haveRTP = attribs.Cast<XmlAttribute> ().Any (attr => attr.Value.Contains (RtpTcp));
		if (!haveRTP) 
			return false;
		// Set desired rtp format for transmission
		var uriForRTP ="http://"+ URI + channel.Password;
		var doc = GetXmlAsync (uriForRTP);
		if (doc == null)
			return false;
		node = doc.DocumentElement.SelectSingleNode (PathToRtpElem, nsmgr);
		node.InnerText = RtpTcp;
		// query for set rtp format
		var result = PutXmlAsync (uriForRTP, doc);
		if (result == null)
			return false;
		var status = result.DocumentElement.SelectSingleNode ("./psia:statusString", nsmgr); 
		return status != null && status.InnerText == "OK";
	}
	/// <summary>
	/// Get xml document with information of camera settings
	/// </summary>
	/// <param name="uri">Queried uri</param>
	/// <returns></returns>
	private XmlDocument GetXmlAsync(string uri){
		try {
            var settings = new XmlReaderSettings
            {
                XmlResolver = new XmlUrlResolver
                {
                    Credentials = _networkCredential
                }
            };

			using (var stream = XmlReader.Create(uri, settings)){
				Logger.Log ($"Getting XML with information about the channels PSIA devices.Get-query: {uri}");
				stream.MoveToContent ();
				var doc = new XmlDocument();
				doc.Load (stream);
				stream.Close ();
				return doc;
			}
		}
		catch(Exception e){
			Logger.Log ($"Error receiving XML with information about Channels PSIA devices: {e.Message}");
			return null;
		}
	}
}
