/*
 * Builds the HTTP address of a camera's CGI JPEG image and hands it to the inherited MJPEG stream
 * reader. OpenStream takes the host from the connection address and parses the port, with "80"
 * passed as the default port text. It picks a per-channel or combined image path, stores the full
 * address in ContentBase and then calls the base OpenStream.
 */
using System;
using System.Net;

using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;


public class CgiJpegStreamProvider : HttpMjpegStreamProvider3
{

    public CgiJpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    static public void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential cc = new NetworkCredential(conParams.Login, conParams.Password);
        String host = conParams.Address.GetAddressPart(AddressPart.Host, conParams.Address);
        Int32 port = Int32.Parse(conParams.Address.GetAddressPart(AddressPart.Port, "80"));
    }


    protected override bool OpenStream(System.Threading.CancellationToken token)
    {

        ipAddress = conParams.Address.GetAddressPart(AddressPart.Host, conParams.Address);
        port = Int32.Parse(conParams.Address.GetAddressPart(AddressPart.Port, "80"));
        auxiliaryText = @"/cgi-bin";

        // Multi-channel servers get the image of the configured channel; for example, channel 3
        // gives /cgi-bin/video.jpg?cam=3. Other devices get /cgi-bin/quad.jpg.
        if (conParams.IsMultiChannelServer)
        {

            ContentBase = String.Format(@"http://{0}:{1}{2}{3}", ipAddress, port, auxiliaryText,
                                                                         String.Format(@"/video.jpg?cam={0}", conParams.ChannelNum));
        }
        else
        {
            ContentBase = String.Format(@"http://{0}:{1}{2}{3}", ipAddress, port, auxiliaryText,
                                                                         "/quad.jpg");
        }

        return base.OpenStream(token);
    }

    protected override string GetUserAgent() { return null; }

    protected override string GetReferer() { return null; }
}
