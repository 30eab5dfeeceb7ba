/// <summary>
/// Receives one session's camera data, possibly from three streams. The thread that calls Start
/// parses framed video packets from the base stream and passes each payload to the video callback.
/// A background thread reads 512-byte audio packets, and another writes the request bytes to a
/// control stream. That control stream is shared through a ConnectionSlot, which the constructor
/// registers under the session id and Stop removes. Start blocks until the video stream ends or
/// fails or, with no video callback, until Stop is called from another thread.
/// </summary>
public class AudioStreamReceiver : StreamFrameProviderBase {
    private System.Collections.Generic.List<PendingPacket2> pendingPackets;
    private System.Threading.Thread requestThread;
    private System.Threading.Thread audioThread;
    private System.IO.Stream audioStream;
    private volatile bool stopRequested;
    private System.Guid sessionId;
    private System.Action<byte[]> videoHandler;
    private System.Action<byte[]> audioHandler;
    private byte[] requestBytes;
    public AudioStreamReceiver(System.IO.Stream videoStream, System.IO.Stream audioSource, System.IO.Stream controlStream, byte[] request, System.Action<byte[]> onVideo, System.Action<byte[]> onAudio, System.Guid id) : base(videoStream) {
        minPacketSize = PacketHeader.HeaderSize;
        sessionId = id;
        videoHandler = onVideo;
        audioHandler = onAudio;
        audioStream = audioSource;
        requestBytes = request;
        // If a slot already exists for this id, it is kept and not replaced.
        Basic.Deprecated.SubStreamExchangePlace<System.Guid, ConnectionSlot>.AddIfNotExists(id, new ConnectionSlot(controlStream));
    }
    public void Stop() {
        stopRequested = true;
        // Only the request thread is stopped here. The audio thread sees the flag only between
        // packets, and the video loop in Start never checks it.
        ThreadHelper.StopThread(requestThread);
        Basic.Deprecated.SubStreamExchangePlace<System.Guid, ConnectionSlot>.RemoveIfExists(sessionId);
    }
    public void Start() {
        stopRequested = false;
        requestThread = new System.Threading.Thread(new System.Threading.ThreadStart(SendRequestLoop), readChunkSize);
        requestThread.IsBackground = true;
        requestThread.Start();
        if (audioHandler != null) {
            audioThread = new System.Threading.Thread(new System.Threading.ThreadStart(ReceiveAudioLoop));
            audioThread.IsBackground = true;
            audioThread.Start();
        }
        // Without a video callback nothing reads the video stream, and the calling thread just
        // checks the stop flag every 3 seconds.
        if (videoHandler == null) {
            while (!stopRequested) {
                ThreadHelper.Sleep(3000);
            }
            return;
        }
        PacketHeader header = null;
        int bytesRead = 0;
        // Each pass appends one chunk, parses every complete packet, then moves any leftover
        // partial bytes to offset 0.
        while ((bytesRead = stream.Read(buffer, writeOffset, readChunkSize)) > 0) {
            writeOffset += bytesRead;
            bytesAvailable = writeOffset - readOffset;
            if (bytesAvailable < minPacketSize) {
                continue;
            }
            while (bytesAvailable >= minPacketSize) {
                header = new PacketHeader(buffer, readOffset, PacketHeader.HeaderSize);
                if (ByteSequenceSearch.SequenceEquals(header.Magic, PacketHeader.MagicBytes)) {
                    // A zero Flags value selects the short header and any other value the extended
                    // one, which moves the start of the payload.
                    int headerLength = header.Flags == 0 ? PacketHeader.HeaderSize : PacketHeader.ExtendedHeaderSize;
                    // The limit leaves room for one more read chunk after the packet is compacted
                    // to offset 0. For example, with a 1000-byte buffer, 100-byte chunks and a
                    // 20-byte header, payloads of at most 880 bytes pass.
                    if (header.PayloadLength < 0 || header.PayloadLength > bufferSize - readChunkSize - headerLength) {
                        throw new System.Exception("Неверная длина пакета.");
                    }
                    // Reads until the whole packet is buffered. When less than a chunk of free
                    // space remains, the unread bytes are first slid to offset 0.
                    while (bytesAvailable < header.PayloadLength + headerLength) {
                        if (bufferSize - writeOffset < readChunkSize) {
                            System.Buffer.BlockCopy(buffer, readOffset, buffer, 0, bytesAvailable);
                            readOffset = 0;
                            writeOffset = bytesAvailable;
                        }
                        bytesRead = ReadMore(readChunkSize);
                        if (bytesRead <= 0) {
                            throw new System.Exception("Ошибка чтения из сокета 2");
                        }
                    }
                    readOffset += header.PayloadLength + headerLength;
                    bytesAvailable = writeOffset - readOffset;
                    byte[] payload = new byte[header.PayloadLength];
                    // readOffset already points past the packet, so the payload is the
                    // PayloadLength bytes just before it.
                    System.Buffer.BlockCopy(buffer, readOffset - header.PayloadLength, payload, 0, header.PayloadLength);
                    videoHandler.Invoke(payload);
                } else {
                    // On a signature mismatch, parsing resumes at the next signature found in the
                    // unread bytes.
                    int found = ByteSequenceSearch.IndexOfSequence(buffer, PacketHeader.MagicBytes, readOffset, bytesAvailable);
                    if (found != -1) {
                        readOffset = found;
                        bytesAvailable = writeOffset - readOffset;
                    } else {
                        bool synced = false;
                        // With no signature found, only the last signature-length bytes are kept,
                        // so a signature split across two reads can still match.
                        System.Buffer.BlockCopy(buffer, writeOffset - PacketHeader.MagicBytes.Length, buffer, 0, PacketHeader.MagicBytes.Length);
                        readOffset = 0;
                        writeOffset = bytesAvailable = PacketHeader.MagicBytes.Length;
                        // Reads go on only while a full chunk still fits. A buffer that fills
                        // without a signature ends Start with an exception.
                        while (!synced && bufferSize - writeOffset >= readChunkSize) {
                            bytesRead = stream.Read(buffer, writeOffset, readChunkSize);
                            if (bytesRead <= 0) {
                                throw new System.Exception("Ошибка чтения из сокета 2");
                            }
                            writeOffset += bytesRead;
                            bytesAvailable = writeOffset - readOffset;
                            found = ByteSequenceSearch.IndexOfSequence(buffer, PacketHeader.MagicBytes, readOffset, bytesAvailable);
                            if (found != -1) {
                                readOffset = found;
                                bytesAvailable = writeOffset - readOffset;
                                synced = true;
                            }
                        }
                        if (!synced) {
                            throw new System.Exception("Не найден следующий пакет.");
                        }
                    }
                }
            }
            if (bytesAvailable != 0) {
                System.Buffer.BlockCopy(buffer, readOffset, buffer, 0, bytesAvailable);
            }
            readOffset = 0;
            writeOffset = bytesAvailable;
            OnChunkProcessed(readChunkSize);
        }
    }
    /// <summary>
    /// Each audio packet is exactly 512 bytes, gathered over as many Read calls as needed and
    /// parsed from offset 0. End of stream ends the thread without logging.
    /// </summary>
    private void ReceiveAudioLoop() {
        try {
            int received = 0;
            byte[] audioBuffer = new byte[2048];
            while (!stopRequested) {
                try {
                    received = 0;
                    while (received < 512) {
                        int count = audioStream.Read(audioBuffer, received, 512 - received);
                        if (count <= 0) {
                            return;
                        }
                        received += count;
                    }
                    AudioPacket packet = new AudioPacket(audioBuffer, 0);
                    if (!ByteSequenceSearch.SequenceEquals(packet.Magic, AudioPacket.MagicBytes)) {
                        throw new Basic.Device.CameraService.SubStreamException("Неверная сигнатура аудио пакета");
                    }
                    audioHandler.Invoke(packet.Data);
                } catch (System.Exception ex) {
                    Logger.Error(ex, "Ошибка при получении аудио данных");
                }
            }
        } catch (System.Exception ex) {
            Logger.Error(ex, "Ошибка в потоке получения аудио");
        }
    }
    /// <summary>
    /// Writes the request bytes to the session's control stream, retrying every second while the
    /// slot is missing or the write throws IOException. It repeats the send every 10 seconds until
    /// stopped, and a slot with a null stream ends the thread.
    /// </summary>
    private void SendRequestLoop() {
        try {
            bool pending = true;
            while (!stopRequested) {
                pending = true;
                while (pending) {
                    try {
                        ConnectionSlot slot = Basic.Deprecated.SubStreamExchangePlace<System.Guid, ConnectionSlot>.GetItem(sessionId);
                        if (slot != null) {
                            lock (slot.SyncRoot) {
                                if (slot.Stream == null) {
                                    return;
                                }
                            }
                            lock (slot.SyncRoot) {
                                slot.Stream.Write(requestBytes, 0, requestBytes.Length);
                            }
                            pending = false;
                        }
                    } catch (System.IO.IOException) {
                    }
                    ThreadHelper.Sleep(1000);
                }
                ThreadHelper.Sleep(10000);
            }
        } catch (System.Exception) {
        }
    }
}
