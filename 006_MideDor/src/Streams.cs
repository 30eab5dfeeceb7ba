/*
 * Supplies camera-specific settings to base library types. An RTSP stream is built on an
 * IsapiSourceBase client with stream id 554, and a command is bound to the /form/setPTZCfg path. A
 * frame provider selects a stream path by stream type on default port 554.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class CameraFrameProvider : RTSPStream
{
	public CameraFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	protected override PsiaClient CreateClient()
	{
		return new IsapiSourceBase(conParams);
	}

	protected override int GetStreamId()
	{
		return 554;
	}
}

internal class PtzConfigCommand : BaseCommand
{
	#region Constants

	private const string CmdUrl = "/form/setPTZCfg";
	#endregion Constants

	#region Constructors: Public

	public PtzConfigCommand(ConnectionParameters conParams) : base(conParams) { }

	#endregion Constructors

	#region Properties: Public
	public override string GetCommandPath
	{
		get
		{
			return CmdUrl;
		}
	}
	#endregion Properties
}

public class HdVgaFrameProvider : BaseFrameProvider2
{
	public HdVgaFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	protected override string GetStreamPath()
	{
		// Every stream type other than main falls back to /VGA, not only one secondary type.
		if (subParams.StreamType != StreamTypes.Main)
		{
			return "/VGA";
		}
		return "/HD";
	}

	protected override int GetDefaultPort()
	{
		return 554;
	}
}
