/*
 * Opens an HTTP GET stream to a device and splits the response into framed packets, handing each
 * packet's payload to the handlers registered for its channel byte. Connect must succeed first,
 * because StartReceiving reads the ResponseStream it sets. StartReceiving builds the
 * channel-to-handler table from StreamContext and passes the stream to FrameStreamReader2 with
 * ParseHeader and DispatchPacket as callbacks. Cancel shortens the timeouts and aborts the request
 * to end reading.
 */
using Gardalor;
using Gardalor.Frames.Video;
using MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

public class VdgClient
{
    protected System.Net.HttpWebResponse Response;        

    protected System.Net.HttpWebRequest Request;
    protected System.IO.Stream ResponseStream;
       
    protected string DeviceId;
    protected int Port;
    protected string Url;
    protected bool IsSecure;
    protected System.Net.NetworkCredential Credentials;

    protected StreamContext StreamSettings;

    protected List<ChannelSubscriber> Subscribers;

    /// <summary>
    /// The constructor only stores its settings; nothing touches the network until Connect.
    /// </summary>
    public VdgClient(
    System.Net.NetworkCredential credentials, 
    string deviceId, int port, string url, 
    bool isSecure,
    VdgStreamType streamType, byte[] payload)
    {
        Credentials = credentials;
        DeviceId = deviceId;
        Port = port;
        Url = url;
        IsSecure = isSecure;

        StreamSettings = new StreamContext()
        { 
            StreamType = streamType, 
            Payload = payload 
        };
    }

    public virtual bool Connect()
    {
        if (!OpenStream()) return false;                     

        return true;
    }    

    /// <summary>
    /// Does nothing before OpenStream has created a request. The 1 ms timeouts are set before Abort
    /// so that a pending read gives up quickly.
    /// </summary>
    public virtual void Cancel()
    {
        if (Request != null)
        {
            Request.Timeout = 1;
            if (ResponseStream != null) ResponseStream.ReadTimeout = 1; // ReadWriteTimeout: refused once the request is sent

            Request.Abort();
        }
    }

    /// <summary>
    /// Rebuilds the table on each call with one subscriber per channel id. An id that appears in
    /// several lists gets several subscribers, and each of them is invoked. Probe and close ids are
    /// always registered, video handlers are keyed by Payload ids, and audio handlers by
    /// PingCommand ids.
    /// </summary>
    public virtual void StartReceiving(Action<byte[]> videoHandler, Action<byte[]> audioHandler, Action<byte[]> probeHandler, Action<byte[]> closeHandler, System.Threading.CancellationToken token)
    {
        Subscribers = new List<ChannelSubscriber>();

        foreach(byte id in StreamSettings.ProbeCommand)
        {
            ChannelSubscriber subscriber = new ChannelSubscriber(probeHandler, id);            
            Subscribers.Add(subscriber);
        }

        foreach (byte id in StreamSettings.CloseCommand)
        {
            ChannelSubscriber subscriber = new ChannelSubscriber(closeHandler, id);
            Subscribers.Add(subscriber);
        }

        if (StreamSettings.StreamType == VdgStreamType.VideoAndAudio ||
        StreamSettings.StreamType == VdgStreamType.VideoOnly)
        {
            foreach(byte id in StreamSettings.Payload)
            {
                ChannelSubscriber subscriber = new ChannelSubscriber(videoHandler, id);
                Subscribers.Add(subscriber);
            }
        }

        if (StreamSettings.StreamType == VdgStreamType.VideoAndAudio ||
        StreamSettings.StreamType == VdgStreamType.AudioOnly)
        {
            foreach(byte id in StreamSettings.PingCommand)
            {
                ChannelSubscriber subscriber = new ChannelSubscriber(audioHandler, id);
                Subscribers.Add(subscriber);
            }
        }

        // Receiving is refused when no channel id was registered at all.
        if (Subscribers.Count > 0)
        {
            FrameStreamReader2 reader = 
            new FrameStreamReader2(ResponseStream, 
            this.ParseHeader, this.DispatchPacket, 
            PacketHeader9.HeaderSize, PacketHeader9.SyncPattern);

            reader.ReadFrames(token);
        
        }else throw new ApplicationException("Не удалось запустить прием данных по Vdg");
    }

    /// <summary>
    /// Any failure, including null Credentials or a non-success response raising a WebException, is
    /// logged and turned into false. Request may still be set after a failed attempt.
    /// </summary>
    private bool OpenStream()
    {
        try
        {
            int timeout = 15000;

            Request =
            (HttpWebRequest) System.Net.WebRequest.Create(Url);            
            
            Request.Method = "GET";
            Request.UserAgent = ClientInfo.UserAgent;

            Request.Timeout = timeout;
            Request.ReadWriteTimeout = timeout;

            // Setting the proxy to null bypasses the system default proxy.
            if (ClientInfo.IsProxyDisabled())
                Request.Proxy = null;

            // The Basic header is sent with the first request rather than after a challenge, and
            // only when a user name or a password is non-empty.
            if (!string.IsNullOrEmpty(Credentials.UserName) ||
            !string.IsNullOrEmpty(Credentials.Password))
            {
                string encoded = 
                BasicAuthEncoder.EncodeBasic(Credentials.UserName, 
                Credentials.Password);

                Request.Headers.Add(System.Net.HttpRequestHeader.Authorization, 
                string.Format("Basic {0}", encoded));
            }

            Response = (System.Net.HttpWebResponse) Request.GetResponse();

            ResponseStream = Response.GetResponseStream();

            return true;
        }
        catch (System.Exception ex)
        {
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    
    }
    
    /// <summary>
    /// Maps the header to a BorderMatch that gives the signature, the 20-byte header size, the
    /// payload length, the total packet length and the channel. Example: a payload of 256 gives a
    /// total of 276.
    /// </summary>
    private BorderMatch ParseHeader(byte[] buffer, int offset, int count)
    {
        PacketHeader9 header = new PacketHeader9(buffer, offset, count); 

        return new BorderMatch(header.Signature, PacketHeader9.HeaderSize, header.PayloadLength, 
        PacketHeader9.HeaderSize + header.PayloadLength, header.ChannelId);
    }

    /// <summary>
    /// end is the index just past the packet's last byte, so the payload starts at end - length.
    /// For example, end 276 and length 256 copy from index 20. The copy lets the reader reuse its
    /// buffer, but all subscribers share this one array.
    /// </summary>
    private void DispatchPacket(byte[] buffer, int end, int length, byte channel)
    {
        byte[] packet = new byte[length];
        Buffer.BlockCopy(buffer, end - length, packet, 0, length);

        foreach(ChannelSubscriber subscriber in Subscribers)
        {
            // A packet whose channel has no subscriber is dropped without notice.
            if (subscriber.Tag == channel)
            {
                subscriber.Callback.Invoke(packet);
            }
        }
    }
}
