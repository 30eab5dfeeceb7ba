/*
 * Opens an HttpStreamClient session whose response stream becomes ProviderStream for subclasses to
 * read, and closes that session in ClearSources, which does nothing when no session is open.
 */
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Trendnet.Basic;
using System.IO;
using System.Threading;
using AlarmSession = HttpStreamClient;


public abstract class HttpStreamProviderBase2 : FrameProviderBase3
{
    protected Stream ProviderStream;
    protected int ReadTimeout;
    private AlarmSession Session;

    public HttpStreamProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // The timeout is 15000 by default and is tripled to 45000 when IsNarrow is set.
        ReadTimeout = 15000;
        if (base.IsNarrow)
        {
            ReadTimeout *= 3;
        }
    }

    protected override bool OpenStream(CancellationToken token)
    {
        Session = new AlarmSession(host, port, Path2, Credentials2, ConnectionHelper.IsSecureConnectionEnabled(conParams), null, base.UsesIpv6);
        Session.Open();
        // Any exception from Open propagates; otherwise OpenStream returns true.
        ProviderStream = Session.ResponseStream;
        return true;
    }

    protected override void ClearSources()
    {
        if (Session != null)
        {
            Session.Close();
            Session = null;
        }
    }
}
