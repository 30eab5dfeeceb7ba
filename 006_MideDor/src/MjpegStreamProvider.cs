/*
 * Receives an MJPEG video stream over plain HTTP. Connect asks the camera for its MJPEG port
 * through a parameter CGI query, builds the stream URL from the host and that port, and hands off
 * to the base connection. ReceiveFrames then reads frames in a loop until cancellation, and
 * ProcessFrame wraps each frame that starts with a JPEG start-of-image marker as a raw MJPEG frame
 * and pushes it on.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using System;
using System.Net;
using System.Threading;

public class MjpegStreamProvider : SubStreamBase
{
    public MjpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
      : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {
        // The host is the IP part of the address, falling back to the whole address string when no
        // IP part is found.
        this.host = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.IP, this.conParams.Address);
        this.streamPath = "";
        // Both stream types query the same MjpegPort parameter; a failed parse leaves controlPort
        // at 0, which makes Connect fail below.
        if (this.subParams.StreamType == StreamTypes.MJPEG)
            int.TryParse(this.GetMainStreamPort(), out this.controlPort);
        else if (this.subParams.StreamType == StreamTypes.H264)
            int.TryParse(this.GetSecondStreamPort(), out this.controlPort);
        if (this.controlPort == 0)
            return false;
        this.streamUrl = string.Format("http://{0}:{1}{2}", (object)this.host, (object)this.controlPort, (object)this.streamPath);
        return base.Connect(cancellationToken);
    }

    protected override string GetMainStreamPort()
    {
        return this.RequestMjpegPort();
    }

    protected override string GetSecondStreamPort()
    {
        return this.RequestMjpegPort();
    }

    private string RequestMjpegPort()
    {
        string str = CameraHttpClient3.SendRequest(this.CameraCredentials, string.Format(
            "http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort", (object)this.conParams.Address));
        Logger.Write("Definition of parameters." + Environment.NewLine + "Request: " + string.Format(
            "http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort", (object)this.conParams.Address)
            + Environment.NewLine + "Answer: " + str);
        // Extracts the value that follows the MjpegPort key, with '=' as the key-value separator.
        return ResponseParser.GetValue(str, "MjpegPort", new char[1] { '=' }, new char[0]);
    }

    protected override void ReceiveFrames(CancellationToken cancellationToken)
    {
        MjpegFrameParser parser = new MjpegFrameParser(this.responseStream);
        while (!cancellationToken.IsCancellationRequested)
        {
            byte[] numArray = parser.ReadFrame();
            // An empty read ends reception through an exception instead of looping on nothing.
            if (numArray == null || numArray.Length == 0)
                throw new SubStreamException("Novus_2dn_mjpeg_video.Parser returned an empty array.");
            this.ProcessFrame(numArray);
        }
    }

    private void ProcessFrame(byte[] frameData)
    {
        if (frameData == null || frameData.Length == 0)
            return;
        // 0xFF 0xD8 is the JPEG start-of-image marker; frames that do not begin with it are
        // dropped without error.
        if (frameData[0] == byte.MaxValue && frameData[1] == (byte)216)
        {
            Gardalor.Frames.Video.RawMJPEGFrame rawMjpegFrame = new Gardalor.Frames.Video.RawMJPEGFrame();
            // The frame is initialised and given a referenced copy of the bytes before it is
            // pushed.
            FrameHelper.Initialize((Gardalor.Frames.RawFrame)rawMjpegFrame);
            ((Gardalor.Frames.RawFrame)rawMjpegFrame).UndecodedRefData = ByteRefFactory.CreateReferencedBytesFrom(frameData);
            this.PushFrame((Gardalor.Frames.RawFrame)rawMjpegFrame);
        }
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        int num = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
