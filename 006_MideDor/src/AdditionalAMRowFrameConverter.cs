/*
 * Reads length-prefixed packets from a stream and hands each payload to the subscribers registered
 * for the packet's channel, drives a device alarm output through HTTP form posts, and turns
 * incoming UDP alarm messages into alarm frames. The packet reader keeps one shared buffer: it
 * appends raw bytes, parses a header at the current packet offset, reads until the whole packet is
 * present, and then moves any leftover bytes to the front. The UDP provider must be started before
 * its receive loop runs, because the loop only continues while the flag set by StartReceiving
 * stays true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor.RealTimeFrameProviding;


    public class SocketFrameReader : StreamReaderBase
    {

            /// <summary>
            /// Subscribers that receive payloads: each packet goes to every entry whose
            /// ChannelIndex equals the header's channel, so a subscriber listed twice gets it twice
            /// and a packet with no match is dropped.
            /// </summary>
            List<FrameSubscriber> _amFrameConverter;

            public SocketFrameReader(Stream stream, List<FrameSubscriber> list)
                : base(stream)
            {
                //номера каналов для выдачи информации
                _amFrameConverter = list;
                // A header can be parsed as soon as this many bytes are pending.
                _minPacketLength = PacketHeader3.HeaderLength;
            }

            public void ReadFrames()
            {
                //читаем данные пока есть
                int res = 0;
                // Each read appends at most one header's worth of bytes at _bufferLength, and the
                // loop ends when Read returns 0 at end of stream.
                while ((res = _stream.Read(_buffer, _bufferLength, PacketHeader3.HeaderLength)) > 0)
                {
                    _bufferLength += res;
                    // Pending means bytes received from the current packet start onward that have
                    // not yet been consumed.
                    _pendingLength = _bufferLength - _packetOffset;

                    if (_pendingLength >= _minPacketLength)
                    {
                        PacketHeader3 packetInfo = new PacketHeader3(_buffer, _packetOffset, PacketHeader3.HeaderLength);

                        if (packetInfo.Signature == PacketHeader3.StatusMask)
                        {
                            // The total size must cover the header and fit in the buffer from the
                            // packet offset, and the payload must fit inside the total; otherwise
                            // reading stops with an exception.
                            if (packetInfo.TotalSize < PacketHeader3.HeaderLength
                                || packetInfo.TotalSize > _buffer.Length - _packetOffset
                                || packetInfo.PayloadLength < 0
                                || packetInfo.PayloadLength > packetInfo.TotalSize)
                            {
                                throw new Exception("Неверный размер GarvoLix пакета: " + packetInfo.TotalSize + ", данные: " + packetInfo.PayloadLength + ".");
                            }

                            // Requests exactly the missing bytes; a read of 0 before the packet is
                            // complete throws.
                            while (_pendingLength < packetInfo.TotalSize)
                            {
                                res = _stream.Read(_buffer, _bufferLength, packetInfo.TotalSize - _pendingLength);
                                _bufferLength += res;
                                _pendingLength = _bufferLength - _packetOffset;
                                if (res <= 0)
                                {
                                    throw new Exception("Ошибка чтения из сокета 2");
                                }
                            }

                            // The payload is taken as the last PayloadLength bytes of the packet:
                            // with offset 0, TotalSize 100 and PayloadLength 80, the offset
                            // becomes 100 and bytes 20..99 are copied.
                            _packetOffset += packetInfo.TotalSize;
                            _pendingLength = _bufferLength - _packetOffset;


                            // Handlers get their own array, so later buffer compaction does not
                            // change data they hold.
                            byte[] data = new byte[packetInfo.PayloadLength];
                            Buffer.BlockCopy(_buffer, _packetOffset - packetInfo.PayloadLength, data, 0, packetInfo.PayloadLength);
                            foreach (FrameSubscriber converter in _amFrameConverter)
                            {
                                if (converter.ChannelIndex == packetInfo.ChannelIndex)
                                {
                                    converter.FrameHandler(data, packetInfo.FrameKind);
                                }

                            }
                        }
                        else
                        {
                            // On an unknown signature, the header bytes are written as decimal
                            // values separated by spaces into the exception message.
                            string s = null;
                            for (int i = 0; i < PacketHeader3.HeaderLength; i++)
                            {
                                s += _buffer[_packetOffset + i].ToString() + " ";
                            }

                            throw new Exception("Неверный идентификатор GarvoLix пакета. Данные начинаются на " + s + "  .");
                        }

                        // Moves the bytes past the packet to index 0, so the next header parse
                        // starts at the buffer start: with 120 buffered bytes and a 100-byte
                        // packet, 20 bytes move and _bufferLength becomes 20.
                        if (_pendingLength != 0)
                        {

                            Buffer.BlockCopy(_buffer, _packetOffset, _buffer, 0, _pendingLength);
                        }

                        _packetOffset = 0;
                        _bufferLength = _pendingLength;

                    }
                }

            }
    }

public class AlarmOutputController2 : DigitalOutputsControllerBase
{
    public AlarmOutputController2(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    /// <summary>
    /// Posts a fixed alarm input/output configuration to the device form and marks impulse mode as
    /// unsupported.
    /// </summary>
    public override void Reinitialization()
    {
        string sc = HttpHelper3.HttpPostString(_proxyRC, $"http://{_host}/goform/WEB_setAlarmIOParam?lg=1",
            "AlarmInId=1&AlarmInName=&AlarmInValidLevel=2&AlarmOutId=1&AlarmOutName=&AlarmOutValidSignal=1&AlarmMode=1&Frequency=0&AlarmTime=0&ID=BASE64_CREDENTIALS_PLACEHOLDER&B1=+++OK++",
            Encoding.ASCII);
        Capabilities.ImpulseModeSupports = false;
    }

    /// <summary>
    /// Управление тревогой. Value - 1 или 0.
    /// </summary>
    public override void SetOutput(int InputNum, int Value)
    {
        // Only output 0 is acted on; other numbers are ignored.
        if (InputNum == 0)
        {
            string sc = HttpHelper3.HttpPostString(_proxyRC, $"http://{_host}/goform/WEB_setAlarmIOParam?lg=1",
            "AlarmInId=1&AlarmInName=&AlarmInValidLevel=2&AlarmOutId=" + AlarmChannelNum(InputNum) + "&AlarmOutName=&AlarmOutValidSignal=" + AlarmValid(Value) + "&AlarmMode=1&Frequency=0&AlarmTime=0&ID=BASE64_CREDENTIALS_PLACEHOLDER&B1=+++OK++",
            Encoding.ASCII);
        }
    }

    /// <summary>
    /// Converts zero-based numbering to the form's one-based id, so 0 becomes 1.
    /// </summary>
    private int AlarmChannelNum(int inp)
    {
        return inp + 1;
    }

    private string AlarmValid(int val)
    {
        // 1 maps to "2"; any other value, 0 included, maps to "1".
        if (val == 1)
            return "2";
        else
            return "1";
    }
}

public class UdpFrameProvider : FrameProviderBase2
{
    protected UdpClient udpClient;
    protected int port;
    protected string localAddress;
    protected IPEndPoint remoteEndPoint;
    private volatile bool _workFlag;

    public UdpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        System.Net.IPHostEntry ip = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
        // The first address of the local host is used together with a fixed port.
        localAddress = ip.AddressList[0].ToString();
        port = 30004;
        remoteEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(localAddress), port);
    }

    protected override bool StartReceiving()
    {
        // The assignment yields true, so starting always reports success; actual receiving happens
        // in ReceiveLoop.
        return _workFlag = true;
    }

    protected override void StopReceiving()
    {
        // Clearing the flag first lets the loop stop after its current iteration.
        _workFlag = false;
        if (udpClient != null)
        {
            udpClient.Close();
            udpClient = null;
        }
    }

    protected override void ReceiveLoop()
    {
        IPEndPoint ipep = null;

        // The receiver is created on each ReceiveLoop run rather than at start.
        udpClient = DiscoverySettingsFactory.GetUDPReceiver(remoteEndPoint.Address.ToString(), remoteEndPoint.Port, GetLogin(), GetPass(), false, false);

        while (_workFlag)
        {
            //ip-адрес входящего пакета записывается в ipep
            byte[] receivedData = udpClient.Receive(ref ipep);


            if (receivedData != null && receivedData.Length > 0)
            {
                string sd = Encoding.ASCII.GetString(receivedData, 0, receivedData.Length);

                // Takes the quoted value that follows AlarmSourceId= from the ASCII text.
                string result = ConfigParser.ExtractValue(sd, "AlarmSourceId=", new[] { '"' }, new[] { '"' });
                OnAlaramFrame(ParseAlarmIndex(result), 1);
                // The alarm stays raised for 3000 ms, and no datagram is read during this pause.
                Thread.Sleep(3000);
                OnAlaramFrame(ParseAlarmIndex(result), 0);
            }
        }
    }

    private int ParseAlarmIndex(string value)
    {
        int index;
        // If parsing fails, index stays 0 and the method returns -1; "3" gives 2.
        int.TryParse(value, out index);
        return index - 1;
    }
}
