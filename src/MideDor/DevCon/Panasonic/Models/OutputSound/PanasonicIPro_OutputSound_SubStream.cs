namespace MideDor.DevCon.Panasonic.Models.OutputSound
{
    /// <summary>
    /// The sound the server sends to a Panasonic iPro camera's speaker (G.726 as its type registers): posted on the HTTP
    /// port as the built HTTP sound sender does, to the camera's /cgi-bin/audio/transmit.cgi (README: path chosen).
    /// </summary>
    public class PanasonicIPro_OutputSound_SubStream : AxisAudioTransmitter
    {
        public PanasonicIPro_OutputSound_SubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
            Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override string AudioPath
        {
            get { return "/cgi-bin/audio"; }
        }
    }
}
