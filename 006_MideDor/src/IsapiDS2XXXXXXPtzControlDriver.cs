/*
 * Supplies PtzBase with the device's PTZ and focus URL templates and the XML bodies sent to them;
 * {0} is filled with the channel and, in the preset goto path, {1} with the preset.
 */
using Basic;
using Basic.Utils.Threading;

using Gardalor.IpDevices;
using Gardalor.IpDevices.CameraServices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.ItemProperties;
using Gardalor.RealTimeFrameProviding;

using Gardalor.Frames.Sound;

internal class IsapiDS2XXXXXXPtzControlDriver : PtzBase
{
    public IsapiDS2XXXXXXPtzControlDriver(ConnectionParameters conParams) : base(conParams)
    {
    }

    #region Paths container

    protected override string ChannelsPath
    {
        // Unlike the other paths, the channel list has no placeholder.
        get { return @"/PTZCtrl/channels"; }
    }

    protected override string ContinuousPath
    {
        get { return @"/PTZCtrl/channels/{0}/continuous"; }
    }

    protected override string PresetsPath
    {
        get { return @"/PTZCtrl/channels/{0}/presets"; }
    }

    protected override string HomePositionGotoPath
    {
        get { return @"/PTZCtrl/channels/{0}/homeposition/goto"; }
    }

    protected override string PresetGotoPath
    {
        get { return @"/PTZCtrl/channels/{0}/presets/{1}/goto"; }
    }

    protected override string FocusPath
    {
        // Focus is addressed under the PSIA video input tree rather than PTZCtrl.
        get { return @"/PSIA/System/Video/inputs/channels/{0}/focus"; }
    }

    #endregion

    #region Command containers

    protected override string FocusDataCommand
    {
        // The focus value goes into the single {0}; this body uses the PSIA namespace, not the one
        // in the PTZ bodies.
        get { return "<FocusData version=\"1.0\" xmlns=\"urn:psialliance-org\"><focus>{0}</focus></FocusData>"; }
    }

    //протокол обмена для PTZ-управления (File Format%20Version.pdf, раздел“5-Передаваемые объекты”):

    //Скорость движения в каждом из 3 направлений в конструкции Veldedor-а выступает неявным образом, поэтому внешне выглядит как команда с 3 параметрами.

    protected override string PtzDataTemplate
    {
        get { return "<PTZData version=\"1.0\" xmlns=\"http://www.veldedor.com/ver10/XMLSchema\"><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>"; }
    }

    protected override string PanTiltAbsolutePositionCommand
    {
        // Same text as PtzDataTemplate, so absolute positioning fills pan, tilt and zoom in that
        // order as {0}, {1}, {2}.
        get { return "<PTZData version=\"1.0\" xmlns=\"http://www.veldedor.com/ver10/XMLSchema\"><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>"; }
    }

    #endregion
}
