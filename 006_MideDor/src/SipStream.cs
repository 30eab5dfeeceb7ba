/*
 * Plays audio to a device by opening a SIP dialog over UDP and then sending RTP packets to the
 * device's audio port. OpenStream reads the serial number and ports through DeviceInfoReader,
 * exchanges OPTIONS, INVITE and ACK on udpListener, and opens udpSender. PlaybackLoop drains
 * frames that PushSoundFrame queues, prefixes each with a header, and after each keep-alive
 * timeout exchanges INFO and a 200 OK with the device. ClearSources ends the dialog with BYE. The
 * device tag in call and the counter seq feed every later request, so OpenStream must succeed
 * first.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Queues;
// The RTP header's sequence number and timestamp are written big-endian: 003's big-endian converter.
using BufferCodec = NalLengthReader;

public class SipStream : CameraStreamBase
{
    private readonly DeviceInfoReader camLib;
    private UdpClient udpListener;
    private UdpClient udpSender;
    private const Int32 frameInterval = 75;
    private IPEndPoint deviceEP;
    private int localPort;
    private string branch;
    /// <summary>
    /// The device's To tag from the INVITE exchange; it is filled into the ACK, INFO, INFO reply
    /// and BYE.
    /// </summary>
    private string call;
    private int? keepAliveTickCount;
    private string serialNumber;
    private int sipPort;
    private int udpPort;
    private string localAddress;

    /// <summary>
    /// Holds an OPTIONS request despite its name: {0} is the serial number, {1} the device address,
    /// {2} the SIP port and {3} the local port.
    /// </summary>
    private const string invite =
                "OPTIONS sip:{0}@{1}:{2} SIP/2.0\r\n" +
                "To: <sip:{0}@{1}:{2}>\r\n" +
                "From: <sip:00000029@127.0.0.1>;tag=09757d28\r\n" +
                "Via: SIP/2.0/UDP 127.0.0.1:{3};branch=z9hG4bK-cada18c3c4a71d192fb1ff2deccc5f8c;rport\r\n" +
                "Call-ID: 3fda7ca6df4e418f5672e2dbd0a79af3@127.0.0.1\r\n" +
                "Contact: <sip:00000029@127.0.0.1:{3}>\r\n" +
                "CSeq: 1 OPTIONS\r\n" +
                "Max-Forwards: 70\r\n" +
                "Content-Type: application/sdp\r\n" +
                "Content-Length: 0\r\n\r\n";

    /// <summary>
    /// An INVITE with a fixed SDP body; here {3} and {4} are the local address and port, so Via and
    /// Contact point back at udpListener.
    /// </summary>
    private const string invite2 =
                "INVITE sip:{0}@{1}:{2} SIP/2.0\r\n" +
                "To: <sip:{0}@{1}:{2}>\r\n" +
                "From: <sip:00000029@127.0.0.1>;tag=09757d97\r\n" +
                "Via: SIP/2.0/UDP {3}:{4};branch=z9hG4bK-b929b0c25a64ec2028bc9d61620db4a9;rport\r\n" +
                "Call-ID: 3fda7ca6df4e418f5672e2dbd0a79af3@127.0.0.1\r\n" +
                "Contact: <sip:00000029@{3}:{4}>\r\n" +
                "CSeq: 1 INVITE\r\n" +
                "Allow: INVITE, ACK, CANCEL, OPTIONS, BYE, REFER, NOTIFY, MESSAGE, SUBSCRIBE, INFO\r\n" +
                "Max-Forwards: 70\r\n" +
                "Content-Type: application/sdp\r\n" +
                "Content-Length: 183\r\n\r\n" +
                "v=0\r\n" +
                "o=SIP 1400584742 807 IN IP4 127.0.0.1\r\n" +
                "s=SIPUA\r\n" +
                "c=IN IP4 127.0.0.1\r\n" +
                "t=0 0\r\n" +
                "a=x-session-id:Yyamsa7ri1HeNWp2Kba\r\n" +
                "m=audio 5556 RTP/AVP 0\r\n" +
                "b=AS:64\r\n" +
                "a=rtpmap:0 pcmu/8000\r\n" +
                "a=sendonly\r\n";

    private const string ack =
                "ACK sip:{0}@{1}:{2} SIP/2.0\r\n" +
                "To: <sip:{0}@{1}:{2}>;tag={3}\r\n" +
                "From: <sip:00000029@127.0.0.1>;tag=09757d97\r\n" +
                "Via: SIP/2.0/UDP {4}:{5};branch=z9hG4bK-bd210d4962c8174ac756072b99845bed;rport\r\n" +
                "Call-ID: 3fda7ca6df4e418f5672e2dbd0a79af3@127.0.0.1\r\n" +
                "CSeq: 1 ACK\r\n" +
                "Max-Forwards: 70\r\n" +
                "Content-Length: 0\r\n\r\n";

    /// <summary>
    /// {6} is the random branch suffix and {7} the current seq used as CSeq.
    /// </summary>
    private const string info =
                "INFO sip:{0}@{1}:{2} SIP/2.0\r\n" +
                "To: <sip:{0}@{1}:{2}>;tag={3}\r\n" +
                "From: <sip:00000029@127.0.0.1>;tag=09757d97\r\n" +
                "Via: SIP/2.0/UDP {4}:{5};branch=z9hG4bK-{6};rport\r\n" +
                "Call-ID: 3fda7ca6df4e418f5672e2dbd0a79af3@127.0.0.1\r\n" +
                "CSeq: {7} INFO\r\n" +
                "Max-Forwards: 70\r\n" +
                "Content-Length: 0\r\n\r\n";

    /// <summary>
    /// The reply to the device's INFO; {4}, {5} and {8} echo the branch, the Call-ID part and the
    /// CSeq taken from that request.
    /// </summary>
    private const string infoResponse =
                "SIP/2.0 200 OK\r\n" +
                "To: <sip:00000029@127.0.0.1>;tag=09757d97\r\n" +
                "From: <sip:{0}@{1}:{2}>;tag={3}\r\n" +
                "Via: SIP/2.0/UDP {1}:{2};branch={4};rport={2};received={1}\r\n" +
                "Call-ID: {5}@127.0.0.1\r\n" +
                "Contact: <sip:00000029@{6}:{7}>\r\n" +
                "CSeq: {8} INFO\r\n" +
                "Content-Length: 0\r\n" +
                "User-Agent:VIVOSIPUA v0.1\r\n\r\n";

    private const string bye =
                "BYE sip:{0}@{1}:{2} SIP/2.0\r\n" +
                "To: <sip:{0}@{1}:{2}>;tag={3}\r\n" +
                "From: <sip:00000029@127.0.0.1>;tag=09757d97\r\n" +
                "Via: SIP/2.0/UDP {4}:{5};branch=z9hG4bK-4e191b90e856d77230e2b0148afffdda;rport\r\n" +
                "Call-ID: 3fda7ca6df4e418f5672e2dbd0a79af3@127.0.0.1\r\n" +
                "CSeq: {6} BYE\r\n" +
                "Max-Forwards: 70\r\n" +
                "Content-Length: 0\r\n\r\n";

    private readonly OutputSoundQueue queue = new OutputSoundQueue(20);
    private readonly BufferCodec byteConverter = new BufferCodec();
    /// <summary>
    /// Starts at 2 because the INVITE used CSeq 1, and it is raised after each keep-alive. The
    /// first INFO therefore goes out with CSeq 2, and a BYE sent after one keep-alive uses CSeq 3.
    /// </summary>
    private int seq = 2;
    /// <summary>
    /// Bytes 2-3 and 4-7 are overwritten in place by PlaybackLoop for every packet; the other bytes
    /// stay as written here.
    /// </summary>
    private readonly byte[] rtpHeaderTemplate = new byte[] { 128, 0, 0, 1, 0, 0, 2, 0, 9, 117, 125, 151 };

    public SipStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
    {
        camLib = new DeviceInfoReader(conParams);
    }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        base.SetServerAndPort(80);

        InitParams();

        udpListener = UdpClientFactory.Create(null, null, false, true, base.UsesIpv6, false);
        udpListener.Connect(ipAddress, sipPort);

        // The port the OS bound for udpListener; it goes into Via and Contact so that replies come
        // back to this socket.
        localPort = (udpListener.Client.LocalEndPoint as IPEndPoint).Port;
        byte[] code = Encoding.UTF8.GetBytes(string.Format(invite, serialNumber, ipAddress, sipPort, localPort));
        UdpClientExtensions.Send(udpListener, code, code.Length);
        // Receive blocks until a datagram arrives; the OPTIONS reply is read only to wait for it,
        // and deviceEP is overwritten with the sender.
        udpListener.Receive(ref deviceEP);

        code = Encoding.UTF8.GetBytes(string.Format(invite2, serialNumber, ipAddress, sipPort, localAddress, localPort));
        UdpClientExtensions.Send(udpListener, code, code.Length);
        // The first datagram after the INVITE is discarded; the second, read next, is the one
        // parsed for the tag.
        udpListener.Receive(ref deviceEP);

        code = udpListener.Receive(ref deviceEP);
        var responseText = Encoding.UTF8.GetString(code);

        // If the To line carries no tag, the group is empty and call stays an empty string for
        // every later request.
        var match = Regex.Match(responseText, @"To:.*;tag=(?<tag>\w+)");
        call = match.Groups["tag"].Value;

        code = Encoding.UTF8.GetBytes(string.Format(ack, serialNumber, ipAddress, sipPort, call, localAddress, localPort));
        UdpClientExtensions.Send(udpListener, code, code.Length);

        // Starts the 34-second keep-alive timer checked in PlaybackLoop.
        keepAliveTickCount = Environment.TickCount;

        // A second socket, connected to the audio port, carries only RTP; SIP traffic stays on
        // udpListener.
        udpSender = UdpClientFactory.Create(null, null, false, false, base.UsesIpv6, false);
        udpSender.Connect(ipAddress, udpPort);

        // Drops frames pushed before the dialog was up.
        queue.Clear();
        return true;
    }

    private void InitParams()
    {
        // The serial number is read first, so a missing one fails before the local address or port
        // lookups.
        serialNumber = camLib.GetSerialNumber();

        // A missing serial number stops OpenStream, since every SIP request URI is built from it.
        if (string.IsNullOrEmpty(serialNumber))
            throw new ParsingException(string.Format("Не удалось выделить адрес из заданной строки: {0}", conParams.Address));

        localAddress = AddressResolver.GetLocalIPv4Address(ipAddress);

        sipPort = camLib.GetSipPort();
        udpPort = camLib.GetAudioPort();
        // Initial endpoint only; each Receive replaces it with the actual sender.
        deviceEP = new IPEndPoint(IPAddress.Parse(ipAddress), sipPort);
    }

    protected override void ClearSources()
    {
        if (udpListener != null)
        {
            // BYE uses the current seq, so its CSeq follows the last INFO; one reply is awaited
            // before the socket is closed.
            byte[] code = Encoding.UTF8.GetBytes(string.Format(bye, serialNumber, ipAddress, sipPort, call, localAddress, localPort, seq));

            UdpClientExtensions.Send(udpListener, code, code.Length);
            udpListener.Receive(ref deviceEP);
            udpListener.Close();
            // Nulling the fields makes a second ClearSources call skip both blocks.
            udpListener = null;
        }

        if (udpSender != null)
        {
            udpSender.Close();
            udpSender = null;
        }
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
    {
        // A short wraps from 32767 to -32768 in unchecked arithmetic, and its two bytes still fill
        // header bytes 2-3.
        short soundCounter = 0;
        FramePacer2 framePerfCounter = new FramePacer2(frameInterval);

        // Advances by 640 only for each sent frame, so packets carry 640, 1280, 1920 and so on; an
        // empty dequeue leaves it unchanged.
        int internalTimestamp = 640;

        while (!cancellationToken.IsCancellationRequested)
        {
            if (IntervalTimer.HasTimedOut(ref keepAliveTickCount, 34000, false))
            {
                string number = RandomString();

                // The branch suffix is new for each keep-alive, while seq supplies the CSeq.
                byte[] code = Encoding.UTF8.GetBytes(string.Format(info, serialNumber, ipAddress, sipPort, call, localAddress, localPort, number, seq));
                UdpClientExtensions.Send(udpListener, code, code.Length);
                // The first datagram after INFO is discarded; the next is taken as the device's
                // own INFO request.
                udpListener.Receive(ref deviceEP);

                code = udpListener.Receive(ref deviceEP);
                string responseText = Encoding.UTF8.GetString(code);

                var branchMatch = Regex.Match(responseText, @"branch=(?<branch>.*);");
                branch = branchMatch.Groups["branch"].Value;

                var sequenceMatch = Regex.Match(responseText, @"CSeq:\s*(?<seq>\d+)\s*INFO");
                string sequence = sequenceMatch.Groups["seq"].Value;

                var callIdMatch = Regex.Match(responseText, @"Call-ID:\s*(?<call>.*)@");
                string callID = callIdMatch.Groups["call"].Value;

                // The 200 OK echoes branch, CSeq and Call-ID from the device's request so that it
                // answers that transaction.
                code = Encoding.UTF8.GetBytes(string.Format(infoResponse, serialNumber, ipAddress, sipPort, call, branch, callID, localAddress, localPort, sequence));
                UdpClientExtensions.Send(udpListener, code, code.Length);

                seq++;
            }

            var rawSoundFrame = queue.Dequeue(frameInterval);

            // A null result means no frame was taken; nothing is sent and neither counter moves.
            if (rawSoundFrame != null)
            {
                var data = byteConverter.GetBytes(internalTimestamp);
                var rtpItit = byteConverter.GetBytes(soundCounter);

                // The counter goes into bytes 2-3 and the timestamp into bytes 4-7 of the shared
                // template before it is joined with the frame payload.
                Buffer.BlockCopy(rtpItit, 0, rtpHeaderTemplate, 2, 2);
                Buffer.BlockCopy(data, 0, rtpHeaderTemplate, 4, 4);

                var audioPacket = ByteArrayJoiner.Concat2(rtpHeaderTemplate, rawSoundFrame.UndecodedRefData.Buffer);
                // Pacing sits between building the packet and sending it, using the pacer made
                // from frameInterval at loop start.
                framePerfCounter.WaitIfNeeded();

                UdpClientExtensions.Send(udpSender, audioPacket, audioPacket.Length);

                soundCounter++;
                internalTimestamp += 640;
            }
        }
    }

    /// <summary>
    /// Producer side: frames wait in the queue until PlaybackLoop dequeues them.
    /// </summary>
    protected override void PushSoundFrame(RawSoundFrame rawSoundFrame)
    {
        queue.Enqueue(rawSoundFrame);
    }

    private string RandomString()
    {
        // Returns 32 characters, each drawn from the 16 hex characters, used after z9hG4bK- in the
        // INFO branch.
        var random = new Random();
        return new string(Enumerable.Repeat("abcdef0123456789", 32).Select(s => s[random.Next(s.Length)]).ToArray());
    }
}
