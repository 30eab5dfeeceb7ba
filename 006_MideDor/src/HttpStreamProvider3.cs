/*
 * Opens an HTTP GET stream for a frame provider and closes it again. Connect gives the stream and
 * the metadata new ids with zeroed timestamps. It sets the user agent, the timeouts, an optional
 * proxy bypass and Basic credentials, then obtains the response and its body stream for subclasses
 * to read. Connections sharing the registry entry First are gated by a ManualResetEvent: the
 * connection that adds the entry sends its request first, and the others wait until that request
 * has answered or failed. ReleaseConnection tears down the request, stream and response and
 * removes the entry.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
 
public abstract class HttpStreamProvider3 : FrameProviderBase3
{
    protected HttpWebRequest Request;
    protected HttpWebResponse Response;
    protected Stream ResponseStream;
    protected int TimeoutMs;
 
    public HttpStreamProvider3( ConnectionParameters conParams,
            SubStreamParameters subParams )
            : base( conParams, subParams )
    {
        base.SetState( new ProviderState() );
        // 15000 ms, tripled to 45000 ms on a slow connection; the same value is used for both the
        // connect timeout and the read/write timeout.
        TimeoutMs = 15000;
        if ( base.IsSlowConnection() )
        {
            TimeoutMs *= 3;
        }
    }
    protected override bool Connect( CancellationToken token )
    {
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        Request = (HttpWebRequest) WebRequest.Create( ContentBase );
        Request.Method = "GET";
        Request.UserAgent = ClientInfo.UserAgent;
        Request.Timeout = TimeoutMs;
        Request.ReadWriteTimeout = TimeoutMs;
        if ( ClientInfo.ShouldBypassProxy() )
        {
            Request.Proxy = null;
        }
        // The Authorization header is added when either the user name or the password is
        // non-empty.
        if ( ( ( !string.IsNullOrEmpty( Credentials2.UserName ) )
                    || ( !string.IsNullOrEmpty( Credentials2.Password ) ) ) )
        {
            string authValue = BasicAuthEncoder
                        .EncodeBasic( Credentials2.UserName,
                            Credentials2.Password );
            Request.Headers.Add( HttpRequestHeader.Authorization,
                        string.Format( "Basic {0}", authValue ) );
        }
        Logger
                    .Log( ( "Установка HTTP-соединения с хостом. GET-запрос: "
                                        + ContentBase ) );
        ManualResetEvent gate = null;
        ManualResetEvent created = new ManualResetEvent( false );
        // When the entry already exists, this call disposes its own event and blocks on the
        // existing one. A ManualResetEvent stays signalled once Set, so later connects pass
        // straight through.
        if ( !base.GetSyncRegistry().TryAdd( "First", created ) )
        {
            created.Dispose();
            gate = (ManualResetEvent) base.GetSyncRegistry().Get( "First" );
            if ( gate != null )
            {
                ( (ManualResetEvent) base.GetSyncRegistry()
                            .Get( "First" ) ).WaitOne();
            }
        }
        try
        {
            Response = (HttpWebResponse) Request.GetResponse();
            ResponseStream = Response.GetResponseStream();
        }
        finally
        {
            // Runs after both success and failure, so waiting connections are released even when
            // GetResponse throws; the exception still propagates.
            gate = (ManualResetEvent) base.GetSyncRegistry().Get( "First" );
            if ( gate != null )
            {
                ( (ManualResetEvent) base.GetSyncRegistry()
                            .Get( "First" ) ).Set();
            }
        }
        return true;
    }
    protected override void ReleaseConnection()
    {
        if ( Request != null )
        {
            Request.Abort();
            Request = null;
        }
        if ( ResponseStream != null )
        {
            ResponseStream.Close();
            ResponseStream = null;
        }
        if ( Response != null )
        {
            Response.Close();
            Response = null;
        }
        // Removing the entry lets the next Connect register a new, unsignalled gate.
        base.GetSyncRegistry().Remove( "First" );
    }
}
