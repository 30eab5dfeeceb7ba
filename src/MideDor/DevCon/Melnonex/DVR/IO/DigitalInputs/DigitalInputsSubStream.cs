using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Melnonex.DVR.IO.DigitalInputs
{
    /// <summary>
    /// 006 MelnonexPlugin.cs maps it to the HCVI recorder's inputs. The Melnonex inputs stream built for the Melnonex clones
    /// (the alarm CGI of DynacolorAlarmClient, the client of the plug-in's own outputs DynacolorDigitalOutputs).
    /// </summary>
    internal class DigitalInputsSubStream : MideDor.DevCon.AxyCam.Models.Alarm.AxyCamAdSeriesAlarmSubStream
    {
        public DigitalInputsSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
