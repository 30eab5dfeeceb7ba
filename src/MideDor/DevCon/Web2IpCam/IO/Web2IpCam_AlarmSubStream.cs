namespace MideDor.DevCon.Web2IpCam.IO
{
    /// <summary>
    /// The virtual camera's alarm inputs, reported as input signal levels like the vendors' alarm sub-streams; asked as
    /// the digital inputs are, under their own method.
    /// </summary>
    public class Web2IpCam_AlarmSubStream : Web2IpCam_DigitalInputsSubStream
    {
        protected override string Method => "getAlarms";

        public Web2IpCam_AlarmSubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
        {
        }
    }
}
