using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Trendnet.Basic;
using System.IO;
using System.Threading;


public abstract class HttpStreamProviderBase2 : FrameProviderBase3
{
    protected Stream ProviderStream;
    protected int ReadTimeout;
    private AlarmSession Session;

    public HttpStreamProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        ReadTimeout = 15000;
        if (base.IsExtendedTimeoutRequired())
        {
            ReadTimeout *= 3;
        }
    }

    protected override bool Connect(CancellationToken token)
    {
        Session = new AlarmSession(host, port, Path2, Credentials2, ConnectionHelper.IsSecureConnectionEnabled(conParams), null, base.GetSessionOptions());
        Session.Open();
        ProviderStream = Session.GetStream();
        return true;
    }

    protected override void Disconnect()
    {
        if (Session != null)
        {
            Session.Close();
            Session = null;
        }
    }
}
