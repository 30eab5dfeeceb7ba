/*
 * Rebroadcasts a real-time camera channel as UDP multicast. ConfigLogHolder holds one shared
 * logger created by its static constructor. MulticastSender opens and configures the multicast
 * socket in its constructor and attaches one video and one audio stream of the channel in OnStart.
 * RefreshChannels serializes each available frame, splits it into packets and sends them to the
 * group endpoint. OnStop disposes the stream source and closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

static class ConfigLogHolder
{
    public static readonly IMcLogger Log;

    static ConfigLogHolder()
    {
        Log = ErrorReporter.GetLogger("ApplyConfigs");
    }
}

public class MulticastSender : AgentBase
{

    #region Описание типов и полей

    readonly IPEndPoint ep;
    readonly UdpPacketizer allocator;
    readonly FrameSerializer serializer;

    /// <summary>
    /// Used twice: as a multicast time-to-live of 10 hops and as the exclusive upper bound of the
    /// idle sleep in RefreshChannels, which therefore waits 0 to 9 milliseconds.
    /// </summary>
    const int minttl = 10;

    readonly StreamTypes st;

    readonly IMcLogger Logger;

    /// <summary>
    /// Created by InitializeSocket and closed in OnStop; RefreshChannels sends every packet through
    /// it.
    /// </summary>
    Socket sender;

    /// <summary>
    /// Null until OnStart assigns it, which is why OnStop checks it before disposing.
    /// </summary>
    MultiplexedStreamSource channelsGetter;
    Guid currentChannel = Guid.Empty;

    readonly string groupInterface;

    public Guid ChannelId { get { return currentChannel; } private set { currentChannel = value; } }

    public StreamTypes StreamType { get { return st; } }


    #endregion

    /// <summary>
    /// Трансляция потока канала на multicast.
    /// </summary>
    /// <param name="startedChannel">Начатый канал</param>
    /// <param name="multicastAddress">Multicast-адрес</param>
    /// <param name="groupInterface">Интерфейс, с которого вещать transmitter-у</param>
    public MulticastSender(Guid startedChannel,
                               string sourceRemotingUrl,
                               string multicastAddress,
                               int udpPort,
                               string groupInterface,
                               StreamTypes type)
        : base(sourceRemotingUrl,
         ChannelDirectory.GetIdleSleep(), true)
    {
        Logger = ErrorReporter.GetLogger("MulticastServer");
        st = type;
        ChannelId = startedChannel;
        this.groupInterface = groupInterface;

        // IPAddress.Parse throws on a malformed address, so a bad address fails construction
        // before any socket is opened.
        IPAddress ip = IPAddress.Parse(multicastAddress);
        ep = new IPEndPoint(ip, udpPort);
        IBytesMemoryManager mgr = BytesMemoryManagerFactory.Create(1024 * 1024 * 16, 524288);
        allocator = new UdpPacketizer(mgr, 1400);
        serializer = new FrameSerializer();

        // The socket is opened at construction, not in OnStart.
        InitializeSocket();
    }

    public void InitializeSocket()
    {

        sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        try
        {
            // Joining the group on groupInterface and naming the same interface as the outgoing
            // one ties the broadcast to that network interface; groupInterface must parse as an IP
            // address or Parse throws.
            sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                new System.Net.Sockets.MulticastOption(ep.Address, IPAddress.Parse(groupInterface)));

            sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface,
                IPAddress.Parse(groupInterface).GetAddressBytes());

            sender.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, minttl);
        }
        catch
        {
            // A failing option closes the new socket before the original exception is rethrown, so
            // a failed setup leaves no socket open.
            sender.Close();
            throw;
        }
    }

    public override void OnStart()
    {
        try
        {
            RealTimeCameraChannel chan =
                     ServerContext.GetServerRealTimeCameraChannel(ChannelId);

            channelsGetter = new MultiplexedStreamSource();

            // Constant streams use SubStreamA with SoundMainStream; every other stream type uses
            // SubStreamB with SoundAltStream.
            if (st == StreamTypes.Constant)
            {
                channelsGetter.AttachStream(chan, ChannelStreamTypes.SubStreamA);
                channelsGetter.AttachStream(chan, ChannelStreamTypes.SoundMainStream);
            }
            else
            {

                channelsGetter.AttachStream(chan, ChannelStreamTypes.SubStreamB);
                channelsGetter.AttachStream(chan, ChannelStreamTypes.SoundAltStream);
            }

            base.OnStart();

            Logger.LogInfo(string.Format("Multicast трансляция на {0}:{1} запущена. Id канала {2}", ep.Address, ep.Port, ChannelId));

        }
        catch (OutOfMemoryException)
        {
            // OutOfMemoryException is rethrown unchanged; every other failure, including one from
            // base.OnStart, is wrapped in a GardalorException that names the interface and the
            // channel.
            throw;
        }
        catch (Exception ex)
        {
            throw new GardalorException(string.Format("Не удалось запустить multicast-трансляцию на интерфейсе {0}. Id канала: {1}", groupInterface, ChannelId), ex);
        }
    }

    public override void OnStop()
    {
        // The base agent is stopped first, then the stream source is disposed and the socket
        // closed; a close failure is only logged, so OnStop does not throw for it.
        base.OnStop();
        if (channelsGetter != null)
            channelsGetter.Dispose();

        try
        {
            sender.Close();
        }
        catch (Exception ex) { ErrorReporter.LogException(this, ex, "Не удалось закрыть соединение с группой " + ep); }
    }

    protected override void RefreshChannels()
    {
        // Each call takes the frames currently available from the attached streams.
        List<FrameRef> frames = channelsGetter.CreateFramesList();

        foreach (FrameRef frame in frames)
        {

            var mulFrames = serializer.Serialize(frame);
            var out_list = allocator.ConvertFragmentsToByte(mulFrames);
            // The finally block disposes every packet buffer and the frame even when SendTo
            // throws; the exception still propagates out of RefreshChannels.
            try
            {
                for ( int i = 0; i < out_list.Count; i++ )
                    sender.SendTo(out_list[i].Buffer, out_list[i].Offset, out_list[i].Length, SocketFlags.None, ep);
            }
            finally
            {
                for (int i = 0; i < out_list.Count; i++)
                    ((IDisposable)out_list[i]).Dispose();
                frame.Dispose();
            }
        }

        // With no frames the call sleeps briefly, Random.Next(10) giving 0 to 9 milliseconds,
        // rather than returning at once.
        if (frames.Count == 0)
            Thread.Sleep(random.Next(minttl));
    }

    readonly Random random = new Random();
}
