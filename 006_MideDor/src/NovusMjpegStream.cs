/* Данный движок работает с камерами Novus_2DN. */
using System;
using System.Threading;
using System.Net;
using Gardalor;
using Basic;
using Basic.Utils;
using Basic.Utils.Network;
using Gardalor.Utils;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

public class NovusMjpegStream : HttpStreamSource2 {
    public NovusMjpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
    }

    protected override bool OpenStream(CancellationToken token) {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
        Path2 = "";

        // Main and sub streams send the same query; an unparsable reply sets port to 0 through
        // TryParse and the open fails, while other stream types keep whatever port already holds.
        if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
            int.TryParse(GetMainStreamPort(), out port);
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
            int.TryParse(GetSubStreamPort(), out port);

        if (port == 0) return false;

        ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);
        return base.OpenStream(token);
    }

    protected virtual string GetMainStreamPort() {
        return RequestMjpegPort();
    }
    protected virtual string GetSubStreamPort() {
        return RequestMjpegPort();
    }

    private string RequestMjpegPort() {
        // Queries conParams.Address as given, port included, and takes the text after '=' in the
        // MjpegPort field of the reply.
        string answer = CameraHttpClient3.SendRequest(Credentials2,
            string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort", conParams.Address));
        Logger.Log("Определение параметров." + Environment.NewLine +
            "Запрос: " + string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort", conParams.Address) + Environment.NewLine +
            "Ответ: " + answer);
        return ResponseParser.GetFieldValue(answer, "MjpegPort", new char[] { '=' }, new char[0]);
    }

    protected override void PlaybackLoop(CancellationToken token) {
        HeaderedFrameReader parser = new HeaderedFrameReader(responseStream);
        // Reads frames until cancelled; a null or empty buffer throws SubStreamException and ends
        // playback.
        while (!token.IsCancellationRequested) {
            byte[] frame = parser.ReadBuffer();
            if (frame == null || frame.Length == 0) throw new SubStreamException("Novus_2DN_Mjpeg_Video. Парсер возвратил пустой массив.");

            ProcessFrame(frame);
        }
    }

    private void ProcessFrame(byte[] data) {
        if (data == null || data.Length == 0) return;

        // Only buffers starting with the JPEG start-of-image marker FF D8 become frames; anything
        // else is dropped.
        if (data[0] == 0xFF && data[1] == 0xD8) {
            RawMJPEGFrame frame = new RawMJPEGFrame();
            // The frame goes to PublishRawFrame before its bytes are attached, then gets its data
            // and is pushed.
            FrameProviderBase3.PublishRawFrame(frame);
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
            PushFrame(frame);
        }
    }


    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {

        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
