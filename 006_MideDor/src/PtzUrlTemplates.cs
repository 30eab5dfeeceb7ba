/*
 * Overrides PsiaPtzControl's URL and XML body templates with paths and bodies for PTZ movement,
 * presets, home position and focus. Every member is a fixed string, so this class holds no state
 * of its own.
 */
using Gardalor.RealTimeFrameProviding;

internal class PtzUrlTemplates : PsiaPtzControl
{
    public PtzUrlTemplates(ConnectionParameters conParams) : base(conParams)
    {
    }

    protected override string ChannelUrlFormat => "/PTZCtrl/channels";
    protected override string ContinuousMoveUrlFormat => "/PTZCtrl/channels/{0}/continuous";
    protected override string PresetsUrlFormat => "/PTZCtrl/channels/{0}/presets";
    protected override string HomePositionUrlFormat => "/PTZCtrl/channels/{0}/homeposition/goto";
    /// <summary>
    /// In these URL templates {0} sits in the channel segment and {1} in the preset segment.
    /// </summary>
    protected override string PresetGotoUrlFormat => "/PTZCtrl/channels/{0}/presets/{1}/goto";

    /// <summary>
    /// Focus is sent under a /PSIA/System/Video path, not under the /PTZCtrl paths used above.
    /// </summary>
    protected override string FocusUrlFormat => "/PSIA/System/Video/inputs/channels/{0}/focus";
    protected override string FocusBodyFormat =>
        @"<FocusData version=""1.0"" xmlns=""urn:psialliance-org""><focus>{0}</focus></FocusData>";
    /// <summary>
    /// {0}, {1} and {2} fill the pan, tilt and zoom elements. DefaultPtzBodyFormat below is the
    /// same template.
    /// </summary>
    protected override string PtzBodyFormat =>
        @"<PTZData version=""1.0"" xmlns=""http://www.veldedor.com/ver10/XMLSchema""><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>";
    protected override string DefaultPtzBodyFormat =>
        @"<PTZData version=""1.0"" xmlns=""http://www.veldedor.com/ver10/XMLSchema""><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>";
}
