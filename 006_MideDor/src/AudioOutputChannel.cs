using System;
using System.Net.Sockets;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;

/// <summary>
/// Sends audio to the device as RTP packets over UDP
/// </summary>
internal class AudioOutputChannel : FrameProviderBase2
{
    private UdpClient m_client;

    /// <summary>
    /// Used both as the dequeue wait and as the DelayTimer period.
    /// </summary>
    const int TransferTimeout = 64;
    private byte _payloadType;
    private readonly CameraConfig _connector;
    readonly OutputSoundQueue _queue = new OutputSoundQueue(20);
    /// <summary>
    /// Supplies the two sequence-number bytes copied to offset 2 of the header.
    /// </summary>
    readonly IByteReader counter = new SequenceCounter();
    // RTP header: version, payload type, sequence number (2 bytes), timestamp (4 bytes), SSRC identifier (4 bytes)
    readonly byte[] _headerData = new [] { (byte)0x80 /*version*/, (byte)0 /*payload type*/, (byte)0x00, (byte)0x01, // sequence number
                                             (byte)0x00, (byte)0x00, (byte)0x02,(byte)0x00, // timestamp
                                             (byte)0x00, (byte)0x00, (byte)0x00,(byte)0x00,}; // SSRC identifier
    
    /// <summary>
    /// Constructor for the connection for this type of device channel
    /// </summary>
    public AudioOutputChannel(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {            
        _connector = new CameraConfig(conParams);
    } 

    //добавление аудиоданных в очередь
    /// <summary>
    /// An audio data push
    /// </summary>
    /// <param name="raw">audio data as raws</param>
    protected override void EnqueueFrame(RawSoundFrame raw)
    {
        _queue.Enqueue(raw);
    }

    /// <summary>
    ///  Device StartWork specific implementation
    /// </summary>
    /// <param name="token">cancellation token</param>
    /// <returns></returns>
    protected override bool StartWork(CancellationToken token)
    {
        // The audio type identifier: 0 = G.711 U, 8 = G.711 A, 98 = G.726
        SetPacketDuration(80);
        var codec = _connector.GetAudioCodec();

        if (codec is G711AOutputSoundCodec)  _payloadType = 8;
        else if (codec is G711UOutputSoundCodec) _payloadType = 0;
        else _payloadType = 98;

        bool useIpv6 = GetUseIpv6();
        m_client = SocketFactory2.CreateUdpClient(null, null, false, false, useIpv6, false);
        // The camera's audio port is fixed at 7878, not taken from the connection parameters.
        m_client.Connect(RemoteAddress, 7878);
        // Drops audio queued before the socket was ready.
        _queue.Clear();

        return true;
    }

    /// <summary>
    /// After the stop we close the socket
    /// </summary>
    protected override void StopStreaming()
    {
        // The null check lets a stop run before any start, or run twice.
        if (m_client != null) { m_client.Close(); m_client = null;}
    }

    //отправка сокета с аудиоданными
    /// <summary>
    /// Socket audio data transmission
    /// </summary>
    /// <param name="token"></param>
    protected override void ProcessVideoStream(CancellationToken token)
    {            
        // A short counter. In the default unchecked context it wraps from 32767 to -32768.
        short totalCounter = 0;            
        // Starts from the initial timestamp bytes of the header.
        uint timestamp = 0x200;
        var timer = new DelayTimer(TransferTimeout);
        // StartWork sets the payload type, so it is written once per run.
        _headerData[1] = _payloadType;
        while (!token.IsCancellationRequested)
        {
            // A null result means the wait timed out, and the loop then checks cancellation again.
            var raw = _queue.Dequeue(TransferTimeout);

            if (raw != null)
            {                    
                var toWrite = counter.GetBytes(totalCounter); 
                // The sequence and timestamp bytes change per packet; the SSRC bytes keep
                // their initial values.
                Buffer.BlockCopy(toWrite, 0, _headerData, 2, 2);
                _headerData[4] = (byte)(timestamp >> 24);
                _headerData[5] = (byte)(timestamp >> 16);
                _headerData[6] = (byte)(timestamp >> 8);
                _headerData[7] = (byte)timestamp;
                var dataToWrite = ByteArrayJoiner.Join(_headerData, raw.UndecodedRefData.Buffer);
                timer.Restart();
                
                UdpSender.Send(m_client, dataToWrite, dataToWrite.Length);

                ++totalCounter;
                // 80 ms packets (SetPacketDuration) at the 8 kHz RTP clock of these codecs.
                timestamp += 80 * 8;
            }
        }
    }
}
