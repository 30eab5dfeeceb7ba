/*
 * Receives camera audio by aiming the inherited multipart audio reader at the audio receive CGI
 * path, with port 80 as the default, before the base class opens the stream.
 */
using Gardalor.RealTimeFrameProviding;

    public class AxisAudioReceiver : MultipartAudioStreamBase
    {
        public AxisAudioReceiver(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(System.Threading.CancellationToken b)
        {
            SetDefaultPort(80);
            Path2 = @"/axis-cgi/audio/receive.cgi?httptype=multipart";
            ContentBase = string.Format(@"http://{0}:{1}{2}", host, port, Path2);
            return base.OpenStream(b);
        }
    }
