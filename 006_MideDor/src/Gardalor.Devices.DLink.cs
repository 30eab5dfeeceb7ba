/*
 * Talks to an IP camera over HTTP and turns its byte streams into frames. PanTiltDevice and
 * RelayOutputDevice send form POSTs for camera movement, presets and relay outputs, and
 * InputStateMonitor polls io.cgi once a second and raises an event for each input whose value
 * changed. AudioSubStream reads length-prefixed PCM blocks and publishes each one as a raw sound
 * frame. The two BufferedFrameReader4 subclasses keep a sliding window (Buffer, FrameStart,
 * BufferLength, AvailableBytes) and move unconsumed bytes to offset zero when free space at the
 * tail falls below ReadChunkSize. The types share no state with one another.
 */
using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gardalor.Frames;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Basic.Device.CameraService;
using Basic.Device;
using Basic.Utils.Network;
using Gardalor.IpDevices;
using MideDor.DevCon.Trendnet.Basic.VideoStream;
using NameValuePair = CameraStreaming.StringPair;

/// <summary>
/// Pan/tilt controller whose commands are POSTs to admin CGI URLs built from BaseUrl, each sent
/// with an ASCII-encoded body.
/// </summary>
public class PanTiltDevice : PtzControllerBase
{
    public PanTiltDevice(string address, string login, string password)
        : base(address, login, password)
    {
        // Passes eight as the preset count to the base helper, and GetPresetsNames returns the
        // resulting PresetNames.
        base.InitPresetNames(8);
    }

    /// <summary>
    /// Переключение камеры в режим управления
    /// </summary>
    public override void Reinitialization()
    {
        // Writes fixed speed 2 and step 5 settings before the capability flags are set. The flags
        // advertise a home position and step moves in every direction but no continuous moves, so
        // callers must move the camera through StepMove.
        HttpDeviceHelper.PostFormText(Credentials, string.Format("{0}admin/pantilt.cgi", BaseUrl), "p_speed=2&t_speed=2&p_step=5&t_step=5&p_scan_speed=0&staytime=1", Encoding.ASCII);
        Capabilities.HomePositionSupports = true;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
        Capabilities.SupportedStepMoveDirections = PanTiltDirection.All;
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    /// <summary>
    /// Установить камеру в заданное положение
    /// </summary>
    /// <param name="presetNum">Номер заданного положения</param>
    public override void SetPresetPosition(int presetNum)
    {
        // presetNum is inserted as it is after "p", so 3 gives move=p3. It is not checked against
        // the eight preset names.
        HttpDeviceHelper.PostFormText(Credentials, string.Format("{0}admin/ptctl.cgi?move=p{1}", BaseUrl, presetNum), "", Encoding.ASCII);
    }

    /// <summary>
    /// Установить домашнюю позицию
    /// </summary>
    public override void MoveToHome()
    {
        HttpDeviceHelper.PostFormText(Credentials, string.Format("{0}admin/ptctl.cgi?move=h", BaseUrl), "", Encoding.ASCII);
    }

    /// <summary>
    /// Переместить камеру на заданное растояние
    /// </summary>
    /// <param name="horizontalStep">Шаг по горизонтали</param>
    /// <param name="verticalStep">Шаг по вертикали</param>
    public override void StepMove(int horizontalStep, int verticalStep)
    {
        // Each pair's Key is the full command URL and its Value is the empty form body. The pairs
        // are posted in array order, so a diagonal step sends the horizontal command before the
        // vertical one.
        NameValuePair[] mvr = GetCommand(horizontalStep, verticalStep);
        for (int i = 0; i < mvr.Length; i++)
            HttpDeviceHelper.PostFormText(Credentials, mvr[i].Key, mvr[i].Value, Encoding.ASCII);
    }

    /// <summary>
    /// Only the sign of each step is used, never its size: (5, 0) and (1, 0) both give a single
    /// move=right. When both steps are zero the result is an empty array and StepMove posts
    /// nothing.
    /// </summary>
    private NameValuePair[] GetCommand(int horiz, int vert)
    {
        int countNonZiroElement = 0;
        if (horiz != 0)
            countNonZiroElement++;
        if (vert != 0)
            countNonZiroElement++;

        NameValuePair[] dr = new NameValuePair[0];

        // When both steps are nonzero, exactly one of the four sign combinations matches, so both
        // slots are always filled.
        if (countNonZiroElement == 2)
        {
            dr = new NameValuePair[countNonZiroElement];
            if (horiz > 0 && vert > 0)
            {
                dr[0] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=right", BaseUrl), "");
                dr[1] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=up", BaseUrl), "");
            }
            else if (horiz > 0 && vert < 0)
            {
                dr[0] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=right", BaseUrl), "");
                dr[1] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=down", BaseUrl), "");
            }
            else if (horiz < 0 && vert > 0)
            {
                dr[0] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=left", BaseUrl), "");
                dr[1] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=up", BaseUrl), "");
            }
            else if (horiz < 0 && vert < 0)
            {
                dr[0] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=left", BaseUrl), "");
                dr[1] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=down", BaseUrl), "");
            }
        }

        // Example: (0, -3) counts one nonzero value and yields the single command move=down.
        if (countNonZiroElement == 1)
        {
            dr = new NameValuePair[countNonZiroElement];
            if (horiz > 0 && vert == 0)
            {
                dr[0] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=right", BaseUrl), "");
            }
            else if (horiz < 0 && vert == 0)
            {
                dr[0] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=left", BaseUrl), "");
            }
            else if (horiz == 0 && vert > 0)
            {
                dr[0] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=up", BaseUrl), "");
            }
            else if (horiz == 0 && vert < 0)
            {
                dr[0] = new NameValuePair(string.Format("{0}admin/ptctl.cgi?move=down", BaseUrl), "");
            }
        }
        return dr;
    }
}

/// <summary>
/// Reads the audio stream of /audio/ACAS.cgi as a series of blocks, each made of a marker, a total
/// length, a fixed header and a PCM payload.
/// </summary>
public class AudioSubStream : HttpStreamProviderBase2
{
    public AudioSubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // If the address has no host part, the whole address is used as the host. The port
        // defaults to "80", and int.Parse throws if the port part is not numeric.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = @"/audio/ACAS.cgi";
        ContentBase = string.Format(@"http://{0}:{1}{2}", host, port, Path2);
    }

    /// <summary>
    /// Keeps reading into r from offset zero until count bytes have arrived. Returns false as soon
    /// as Read returns zero or less, leaving r partly filled. A count of zero returns true without
    /// reading.
    /// </summary>
    bool Recv(byte[] r, int count)
    {
        int offs = 0;
        while (count != 0)
        {
            int n = ProviderStream.Read(r, offs, count);
            if (n < 1)
                return false;

            offs += n;
            count -= n;
        }

        return true;
    }


    protected override void PlaybackLoop(CancellationToken exitRequestingToken)
    {
        // Генерация идентификатора сессии.
        MetadataStreamId = Guid.NewGuid();

        // Обнуление счетчиков на начало потока.
        MetadataTimestamp = 0;

        // buf starts at four bytes, only grows, and is reused for every block header.
        int sizeHeader = 4;
        byte[] buf = new byte[sizeHeader];
        byte[] buf1 = null;
        while ((!isRunning) && (!exitRequestingToken.IsCancellationRequested))
        {
            // Any framing failure breaks out of the loop and ends playback. The first word is
            // compared with the marker as a uint in machine byte order.
            if (!Recv(buf, sizeof(uint))) break;
            if (BitConverter.ToUInt32(buf, 0) != 0xF6010000) break;

            if (!Recv(buf, sizeof(uint))) break;
            // The length word counts the 8 bytes of marker and length, so size is what remains of
            // the header. It must reach 28 bytes (six uints plus two shorts) so that every field
            // read below is inside buf. Example: a length of 36 gives size 28, which is accepted.
            int size = BitConverter.ToInt32(buf, 0) - 8;
            if (size < (sizeof(uint) * 6) + (sizeof(short) * 2)) break;
            if (size > buf.Length)
                buf = new byte[size];

            if (!Recv(buf, size)) break;

            // The first header word is the payload length. Values above int.MaxValue stop playback
            // because they could not size an array.
            uint len = BitConverter.ToUInt32(buf, 0);
            if (len > int.MaxValue) break;
            // An unknown codec throws SubStreamException instead of breaking, so it propagates out
            // of PlaybackLoop.
            int compressionCodec = BitConverter.ToInt16(buf, 20);
            if (compressionCodec != 0x0010)
                throw new Basic.Device.CameraService.SubStreamException("Unknown type of audiocodec: " + compressionCodec);

            // The remaining fields are 16-bit values at offsets 22 (header size), 24 (sample rate)
            // and 26 (channel count).
            int headerSize = BitConverter.ToInt16(buf, (sizeof(uint) * 5) + (sizeof(short)));
            int sampleRate = BitConverter.ToInt16(buf, (sizeof(uint) * 6));
            int channelsCount = BitConverter.ToInt16(buf, (sizeof(uint) * 6) + sizeof(short));

            // buf1 is reused only when consecutive payloads have the same length; otherwise a new
            // array is allocated.
            if (buf1 == null || buf1.Length != len)
                buf1 = new byte[len];

            if (!Recv(buf1, buf1.Length)) break;

            // Each frame is published through FrameProviderBase3.PublishRawFrame first and then
            // pushed into this provider's own queue.
            RawSoundFrame rsf = new RawPCMFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buf1), sampleRate, channelsCount, headerSize, GBitOrder.NotDefined);
            FrameProviderBase3.PublishRawFrame(rsf);
            base.PushFrame(rsf);
        }
    }
}

/// <summary>
/// Splits a stream into packets, each made of a ChunkHeader2 header and a payload. The header's
/// DataLength must equal ChunkHeader2.FrameType, and its Timestamp field is used as the payload
/// length.
/// </summary>
public class DLinkPacketStreamReader : BufferedFrameReader4
{
    /// <summary>
    /// Receives a newly allocated array for each payload.
    /// </summary>
    private Action<byte[]> Handler = null;

    public DLinkPacketStreamReader(Stream nStr, Action<byte[]> buffReadyCallback)
        : base(nStr)
    {
        MinHeaderScanLength = ChunkHeader2.HeaderSize;
        Handler = buffReadyCallback;
    }

    /// <summary>
    /// Runs until Read returns zero or less, or until cancellation is seen. Cancellation is checked
    /// only after each read completes.
    /// </summary>
    public void ProcessStream(CancellationToken token)
    {
        int count = 0;
        while ((count = BaseStream.Read(Buffer, BufferLength, ReadChunkSize)) > 0
            && !token.IsCancellationRequested)
        {
            BufferLength += count;
            AvailableBytes = BufferLength - FrameStart;
            // Headers are parsed only once a whole header is buffered; with fewer bytes the loop
            // just reads more.
            if (AvailableBytes >= MinHeaderScanLength)
            {
                do
                {
                    ChunkHeader2 frameHeader = new ChunkHeader2(Buffer, FrameStart, ChunkHeader2.HeaderSize);
                    // A mismatched identifier throws instead of skipping bytes, so one corrupt
                    // header ends processing.
                    if (frameHeader.DataLength == ChunkHeader2.FrameType)
                    {
                        if (frameHeader.Timestamp < 0)
                            throw new Exception("Неверная длина DLink пакета.");

                        /// БЛОК ДЛЯ ПРИЕМА ПОЛНОГО ФРЕЙМА
                        while (AvailableBytes < ChunkHeader2.HeaderSize + frameHeader.Timestamp)
                        {
                            // The inner loop reads until the header and payload are fully
                            // buffered. When less than one ReadChunkSize is free at the tail, the
                            // unconsumed bytes are first moved to offset zero.
                            if ((BufferCapacity - BufferLength) < ReadChunkSize)
                            {
                                if (AvailableBytes != 0)
                                    System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, AvailableBytes);

                                FrameStart = 0;
                                BufferLength = AvailableBytes;
                            }
                            EnsureCapacity(ReadChunkSize);

                            count = BaseStream.Read(Buffer, BufferLength, ReadChunkSize);
                            // If the stream ends in the middle of a packet, the method returns and
                            // the partial packet is dropped.
                            if (count <= 0)
                                return;
                            BufferLength += count;
                            AvailableBytes = BufferLength - FrameStart;
                        }

                        // Example: with FrameStart 0, a header of size H and a payload length of
                        // 100, FrameStart becomes H+100 and the copy starts at H.
                        FrameStart += (ChunkHeader2.HeaderSize + frameHeader.Timestamp);

                        AvailableBytes = BufferLength - FrameStart;
                        byte[] frame = new byte[frameHeader.Timestamp];
                        System.Buffer.BlockCopy(Buffer, FrameStart - frameHeader.Timestamp, frame, 0, frameHeader.Timestamp);
                        Handler(frame);

                    }
                    else
                        throw new Exception("Неверный идентификатор DLink пакета.");
                } while (AvailableBytes >= MinHeaderScanLength);

                // After all complete packets are handled, any partial header left over is moved to
                // the front so the next Read appends to it.
                if (AvailableBytes != 0)
                    System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, AvailableBytes);

                FrameStart = 0;
                BufferLength = AvailableBytes;

                EnsureCapacity(ReadChunkSize);
            }
        }
    }
}


/// <summary>
/// Finds frames by scanning byte by byte for MediaChunk.StartMarker followed by two little-endian
/// int32 lengths. Each returned frame is stLen+ctxLen bytes counted from the marker itself.
/// </summary>
public class SignatureFrameReader : BufferedFrameReader4
{
    /// <summary>
    /// _collectionStarted is true from the moment a valid header is found at FrameStart until its
    /// frame is returned. _frameExpectedLength stays -1 until the first header is found.
    /// </summary>
    bool _collectionStarted;
    int _frameExpectedLength;
    public SignatureFrameReader(Stream nStr)
        : base(nStr)
    {
        // The scan window is the marker plus the two 4-byte length fields. CheckBoundaryPos
        // compares four marker bytes and reads bytes up to FrameStart+11.
        MinHeaderScanLength = MediaChunk.StartMarker.Length + 4 + 4;
        _collectionStarted = false;
        _frameExpectedLength = -1;
    }

    bool CheckBoundaryPos()
    {
        bool isFrameBoundaryPos = false;
        int stLen = 0;
        int ctxLen = 0;
        if (Buffer[FrameStart] == MediaChunk.StartMarker[0] &&
        Buffer[FrameStart + 1] == MediaChunk.StartMarker[1] &&
        Buffer[FrameStart + 2] == MediaChunk.StartMarker[2] &&
        Buffer[FrameStart + 3] == MediaChunk.StartMarker[3])
        {
            // The bytes are assembled little-endian whatever the platform's byte order: 10 00 00
            // 00 gives 16.
            stLen = Buffer[FrameStart + 4] | (Buffer[FrameStart + 5] << 8) | (Buffer[FrameStart + 6] << 16) | (Buffer[FrameStart + 7] << 24);
            ctxLen = Buffer[FrameStart + 8] | (Buffer[FrameStart + 9] << 8) | (Buffer[FrameStart + 10] << 16) | (Buffer[FrameStart + 11] << 24);
            // Negative lengths, or a sum above int.MaxValue, are rejected. ReadFrame then moves
            // forward one byte and keeps scanning.
            if (stLen >= 0 && ctxLen >= 0 && (long)stLen + ctxLen <= int.MaxValue)
            {
                _frameExpectedLength = stLen + ctxLen;
                isFrameBoundaryPos = true;
            }
        }
        return isFrameBoundaryPos;
    }

    /// <summary>
    /// Returns one frame per call, or null once FillBuffer reports that no more bytes can be read.
    /// </summary>
    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        while (frame == null)
        {
            // Once a header is found, the frame is returned only when all of its expected bytes
            // are buffered.
            if (AvailableBytes >= _frameExpectedLength && _collectionStarted)
            {
                frame = new byte[_frameExpectedLength];
                System.Buffer.BlockCopy(Buffer, FrameStart, frame, 0, _frameExpectedLength);
                FrameStart = FrameStart + _frameExpectedLength;
                AvailableBytes = BufferLength - FrameStart;
                _collectionStarted = false;
                return frame;
            }

            // The test is strictly greater, so one byte more than the scan window must be buffered
            // before a header is checked. On a mismatch FrameStart moves forward one byte and the
            // scan resumes.
            if (AvailableBytes > MinHeaderScanLength && (!_collectionStarted))
            {
                _collectionStarted = CheckBoundaryPos();
                if (!_collectionStarted)
                {
                    FrameStart++;
                    AvailableBytes = BufferLength - FrameStart;
                    continue;
                }
            }

            if (AvailableBytes < _frameExpectedLength || (!_collectionStarted))
            {
                // The compaction copy is skipped when FrameStart is already zero, because the data
                // is already at the front.
                if ((BufferCapacity - BufferLength) < ReadChunkSize)
                {
                    if (AvailableBytes != 0 && FrameStart != 0)
                        System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, AvailableBytes);

                    FrameStart = 0;
                    BufferLength = AvailableBytes;
                }

                if (FillBuffer(ReadChunkSize) == 0)
                    return null;
            }
        }
        return frame;
    }
}


/// <summary>
/// Drives relay outputs through POSTs to /config/io.cgi on Address.
/// </summary>
public class RelayOutputDevice : DigitalOutputsControllerBase
{
    public RelayOutputDevice(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams) { }

    /// <summary>
    /// Переключение устройства вывода в режим управления
    /// </summary>
    public override void Reinitialization()
    {
        // Reinitialization always switches out1 off and reports that impulse mode is unsupported.
        HttpDeviceHelper.PostFormText(Credential, string.Format(@"http://{0}{1}", Address, "/config/io.cgi"), "out1=off", Encoding.ASCII);
        Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int outID, int state)
    {
        // Example: SetOutput(2, 1) posts "out2=on". outID is not range-checked.
        HttpDeviceHelper.PostFormText(Credential, string.Format(@"http://{0}{1}", Address, "/config/io.cgi"), String.Format("out{0}={1}", outID, CommandStrStatebyIntState(state)), Encoding.ASCII);
    }

    /// <summary>
    /// Only 1 maps to "on"; 0, 2 and -1 all map to "off".
    /// </summary>
    string CommandStrStatebyIntState(int st)
    {
        if (st == 1)
            return "on";
        else
            return "off";
    }
}

/// <summary>
/// Polls /config/io.cgi for key/value pairs and raises OnInputSignalLevelChanged for each input key
/// whose value differs from the last one reported.
/// </summary>
public class InputStateMonitor : FrameProviderBase3
{
    /// <summary>
    /// InputStates holds the last value reported for each key. LatestStates is refilled on every
    /// poll and then cleared.
    /// </summary>
    protected System.Collections.Generic.Dictionary<string, string> InputStates;
    protected System.Collections.Generic.Dictionary<string, string> LatestStates;
    protected bool Enabled;

    public InputStateMonitor(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = @"/config/io.cgi";
        ContentBase = String.Format(@"http://{0}:{1}{2}", host, port, Path2);

        InputStates = new System.Collections.Generic.Dictionary<string, string>();
        LatestStates = new System.Collections.Generic.Dictionary<string, string>();
    }

    protected override bool OpenStream(System.Threading.CancellationToken exitRequestingToken)
    {
        // ForWorkStatusCheck seeds InputStates with a first poll, so inputs already in a given
        // state at start are not reported; only later changes are. bool.Parse reads back the
        // "True" or "False" produced by ToString.
        return Enabled = bool.Parse(GetEnabledText());
    }

    protected override void ClearSources()
    {
        Enabled = false;
        InputStates.Clear();
        LatestStates.Clear();
    }

    protected override void PlaybackLoop(CancellationToken exitRequestingToken)
    {
        while (Enabled && !exitRequestingToken.IsCancellationRequested)
        {
            // The returned dictionary replaces LatestStates. It is cleared after every poll, so
            // nothing from an earlier poll carries over.
            LatestStates = CameraHttpClient3.GetKeyValuesInto(Credentials2, ContentBase, LatestStates);

            foreach (string key in LatestStates.Keys)
            {
                // Only keys starting with "in" are considered. A key is reported when it is new or
                // its value changed: "in1" going from off to on raises port 0 with level 1.
                if (key.StartsWith("in") && (!InputStates.ContainsKey(key) || InputStates[key] != LatestStates[key]))
                {
                    InputStates[key] = LatestStates[key];
                    // The port number comes from the last character of the key only.
                    base.OnInputSignalLevelChanged(KeyCodeToPortNumber(key.Substring(key.Length - 1, 1)), CodeStateToIntState(InputStates[key]));
                }
            }
            LatestStates.Clear();
            // Polls happen about once a second. Cancellation is checked only between polls.
            ThreadHelper.SleepSafely(1000);
        }
    }

    /// <summary>
    /// Replaces InputStates with a fresh poll and returns false when the poll returned no pairs.
    /// </summary>
    private bool ForWorkStatusCheck()
    {
        InputStates = CameraHttpClient3.GetKeyValues(Credentials2, ContentBase);
        if (InputStates.Count <= 0)
            return false;
        return true;
    }

    protected string GetEnabledText()
    {
        return ForWorkStatusCheck().ToString();
    }

    /// <summary>
    /// Performs the same poll and returns the same text as GetEnabledText.
    /// </summary>
    protected string GetStateText()
    {
        return ForWorkStatusCheck().ToString();
    }

    /// <summary>
    /// Only the exact string "on" maps to 1; any other value, including "ON", maps to 0.
    /// </summary>
    int CodeStateToIntState(string value)
    {
        if (value == "on")
            return 1;
        else
            return 0;
    }


    /// <summary>
    /// Converts the digit to a zero-based port: "3" gives 2. A character that is not numeric falls
    /// back to 1, which also gives port 0.
    /// </summary>
    int KeyCodeToPortNumber(string value)
    {
        int numPort = 1;
        if (!int.TryParse(value, out numPort))
            numPort = 1;
        return numPort = numPort - 1;
    }
}
