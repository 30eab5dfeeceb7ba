/// <summary>
/// Sends raw sound frames to the host over UDP. ProcessSoundFrame queues each frame, OpenUdp
/// connects a UDP client to the host on port 5432, and SendLoop keeps taking byte arrays off the
/// shared queue and sending them through that client.
/// </summary>
class AudioUdpProvider : FrameProviderBase9 {
    protected AudioFrameQueue frameQueue;
    System.Net.Sockets.UdpClient udpClient;

    public AudioUdpProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) {
        this.frameQueue = new AudioFrameQueue(200, 1000);
    }

    protected override void ProcessSoundFrame(Gardalor.Frames.Sound.RawSoundFrame rsf) {
        this.frameQueue.Enqueue(rsf);
    }

    protected override bool OpenUdp() {
        SetDefaultPort(80);
        udpClient = DiscoverySettingsFactory.CreateUdpClient(null, null, false, false, GetLocalAddress(), false);
        udpClient.Connect(Host, 5432);

        return true;
    }

    protected override void CloseUdp() {
        // CloseUdp can be called before OpenUdp has created the client, so it only closes a client
        // that exists.
        if (this.udpClient != null) {
            this.udpClient.Close();
        }
    }

    protected override void SendLoop() {
        while (true) {
            byte[] data = frameQueue.Dequeue();
            // A null from Dequeue is skipped rather than sent. The loop has no exit of its own.
            if (data != null) {
                UdpSender.Send(udpClient, data, data.Length);
            }
        }
    }
}
