/*
 * Holds the endpoint paths and XML body templates for pan, tilt, zoom, preset, home-position and
 * focus requests, and passes the connection parameters straight to PtzControl2. In the URL
 * templates, {0} takes the channel number and {1} takes the preset id.
 */
using Gardalor.RealTimeFrameProviding;

internal class PtzControlEndpoints : PtzControl2
{
	protected override string ChannelUrlFormat => "/PTZCtrl/channels";
	protected override string ContinuousUrlFormat => "/PTZCtrl/channels/{0}/continuous";
	protected override string PresetsUrlFormat => "/PTZCtrl/channels/{0}/presets";
	protected override string HomeGotoUrlFormat => "/PTZCtrl/channels/{0}/homeposition/goto";
	protected override string PresetGotoUrlFormat => "/PTZCtrl/channels/{0}/presets/{1}/goto";
	/// <summary>
	/// Unlike the other endpoints, the focus path carries a /PSIA prefix, and its body uses the
	/// psialliance namespace instead of the PTZData one.
	/// </summary>
	protected override string FocusUrlFormat => "/PSIA/System/Video/inputs/channels/{0}/focus";
	protected override string FocusBodyFormat => "<FocusData version=\"1.0\" xmlns=\"urn:psialliance-org\"><focus>{0}</focus></FocusData>";
	/// <summary>
	/// Pan, tilt and zoom fill {0}, {1} and {2} in that order.
	/// </summary>
	protected override string PtzBodyFormat => "<PTZData version=\"1.0\" xmlns=\"http://www.veldedor.com/ver10/XMLSchema\"><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>";
	protected override string AlternatePtzBodyFormat => "<PTZData version=\"1.0\" xmlns=\"http://www.veldedor.com/ver10/XMLSchema\"><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>";
	public PtzControlEndpoints(ConnectionParameters conParams)
		: base(conParams)
	{
	}
}
