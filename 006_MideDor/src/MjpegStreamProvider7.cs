/*
 * Pulls a multipart JPEG push stream from the camera's /liveimg.cgi over HTTP.
 * OpenStream(CancellationToken) derives the host, port and full URL from the connection address
 * and resets stream ids and timestamps. The private OpenStream then makes two requests: one to the
 * site root to gather cookies, and one to the stream URL carrying those cookies. The second
 * response stays open for the inherited PlaybackLoop, which reads it with the Main parser kind set
 * in the constructor.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Sanyo.Basic.Parser;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;

public class MjpegStreamProvider7 : MultipartStreamProvider
{
    // methods
    private string GetQueryString()
    {
        string query = "?serverpush=1&jpeg=1";
        // The rate is forced only when the camera's own setting is not used; LiveFrameRate 10
        // gives ?serverpush=1&jpeg=1&framerate=10.
        if (!base.subParams.IsUsingCamFrameRateSetting)
        {
            query = query + "&framerate=" + base.subParams.LiveFrameRate.ToString();
        }
        return query;
    }

    public MjpegStreamProvider7(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        this.ParserKind = ParserType.Main;
    }

    private bool OpenStream(CookieContainer cookies)
    {
        string url;
        if (cookies == null)
        {
            url = string.Format("http://{0}:{1}", this.host, this.port);
        }
        else
        {
            url = this.ContentBase;
        }
        this.Request = (HttpWebRequest)WebRequest.Create(url);
        this.Request.Method = "GET";
        this.Request.UserAgent = ClientInfo.UserAgent;
        this.Request.Timeout = this.TimeoutMilliseconds;
        this.Request.ReadWriteTimeout = this.TimeoutMilliseconds;
        if (ClientInfo.ShouldBypassProxy())
        {
            this.Request.Proxy = null;
        }
        if (cookies == null)
        {
            this.Request.CookieContainer = new CookieContainer();
        }
        else
        {
            this.Request.CookieContainer = cookies;
        }
        // A Basic header is added when either the user name or the password is non-empty.
        if (!string.IsNullOrEmpty(this.Credentials2.UserName) || !string.IsNullOrEmpty(this.Credentials2.Password))
        {
            string encoded = BasicAuthEncoder.EncodeBasic(this.Credentials2.UserName, this.Credentials2.Password);
            this.Request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", encoded));
        }
        if (cookies == null)
        {
            this.Response = (HttpWebResponse)this.Request.GetResponse();
            this.Request.Abort();
            this.Response.Close();
            // The recursive call passes a non-null container, so it takes the second branch and
            // returns after one more request.
            return this.OpenStream(this.Request.CookieContainer);
        }
        this.Response = (HttpWebResponse)this.Request.GetResponse();
        return true;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        this.host = NetworkAddressHelper.GetAddressPart(base.conParams.Address, AddressPart.Host, base.conParams.Address);
        // Falls back to port 80 when the address carries none.
        this.port = int.Parse(NetworkAddressHelper.GetAddressPart(base.conParams.Address, AddressPart.Port, "80"));
        this.Path2 = "/liveimg.cgi" + this.GetQueryString();
        this.ContentBase = string.Format("http://{0}:{1}{2}", this.host, this.port, this.Path2);
        this.MetadataStreamId = Guid.NewGuid();
        this.MetadataTimestamp = 0L;
        this.StreamId = Guid.NewGuid();
        this.FrameTimestamp = 0L;
        return this.OpenStream(null);
    }

    protected string GetPrimaryStreamPath()
    {
        return null;
    }

    protected string GetSecondaryStreamPath()
    {
        return null;
    }

    public new static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
