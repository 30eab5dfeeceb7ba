using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;

internal class DynamicChannelService : IsapiBaseProvider
{
	public DynamicChannelService(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor = null)
		: base(conParams, cgiCommandExecutor)
	{
	}

	#region Абстракции

	/// <summary>
	/// These paths sit under IsapiRoot. The node names below are used to pick channel entries out
	/// of the device's responses.
	/// </summary>
	protected override string StreamingChannelsUrl
	{
		get { return GetHttpBaseAddress + "/Custom/SelfExt/ContentMgmt/DynStreaming/channels"; }
	}

	protected override string VideoInputsUrl
	{
		get { return GetHttpBaseAddress + "/Custom/SelfExt/ContentMgmt/DynVideo/inputs"; }
	}

	protected override string StreamingChannelElement
	{
		get { return "dynStreamingChannel"; }
	}

	protected override string VideoInputChannelElement
	{
		get { return "DynVideoInputChannel"; }
	}

	#endregion
}
