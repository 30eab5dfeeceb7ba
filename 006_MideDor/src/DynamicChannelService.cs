/*
 * Points the ISAPI connection helper at the custom dynamic streaming endpoints: channel and
 * video-input paths under IsapiRoot, plus the XML element names used for a channel and for an
 * input channel.
 */
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;

internal class DynamicChannelService : IsapiConnectionHelper
{
	public DynamicChannelService(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor = null)
		: base(conParams, cgiCommandExecutor)
	{
	}

	#region Абстракции

	protected override string DynStreamingChannelsPath
	{
		get { return IsapiRoot + "/Custom/SelfExt/ContentMgmt/DynStreaming/channels"; }
	}

	protected override string DynVideoInputsPath
	{
		get { return IsapiRoot + "/Custom/SelfExt/ContentMgmt/DynVideo/inputs"; }
	}

	protected override string ChannelNodeName
	{
		get { return "dynStreamingChannel"; }
	}

	protected override string InputChannelNodeName
	{
		get { return "DynVideoInputChannel"; }
	}

	#endregion
}
