/// <summary>
/// Reads plate results from an alarm HTTP session and raises one event per chunk. Initialize opens
/// the session and builds a ByteChunkReader2 over its response stream. ProcessPlates needs
/// Initialize to have run first, and Stop closes the session.
/// </summary>
internal class PlateRecognitionSession : PlateDetectorBase {
    /// <summary>
    /// Bytes per result chunk, marker included; the parser reads fields up to offset 86 inside it.
    /// </summary>
    private const int ChunkLength = 154;
    private AlarmSession alarmSession;
    private ByteChunkReader2 chunkReader;
    private readonly IChunkReaderFactory readerFactory = new ChunkReaderFactory();
    public PlateRecognitionSession(Gardalor.RealTimeFrameProviding.ConnectionParameters conParameters, System.Net.NetworkCredential credential) : base(conParameters, credential) {
    }
    public override bool Initialize() {
        base.Initialize();
        // Calling Initialize again closes the previous session before opening a new one.
        alarmSession?.Close();
        alarmSession = PicUploadClientFactory.InitializeHttpClient(ConParams, Credential);
        alarmSession.Open();
        StreamWithHeader pattern = new StreamWithHeader(alarmSession.GetResponseStream(), ChunkHeader, ChunkLength);
        chunkReader = readerFactory.CreateReader<ByteChunkReader2>((TransportPattern)pattern);
        return true;
    }
    public override void ProcessPlates(System.Threading.CancellationToken cancellationToken) {
        Basic.Data.ByteDataChunk chunk = chunkReader.ReadChunk(cancellationToken);
        // A null chunk raises no event.
        if ((object)chunk == null) {
            return;
        }
        PlateInfo2 plate = PlateEventParser.ParseEvent(chunk, LocalTimeZone);
        Basic.Device.Analysts.Events.CameraBuiltInPlateRecognitionEvent plateEvent = new Basic.Device.Analysts.Events.CameraBuiltInPlateRecognitionEvent(plate.PlateNumber, plate.Direction, plate.Image, plate.Country, 1, plate.CaptureTime);
        OnPlateFound(plateEvent);
    }
    public override void Stop() {
        alarmSession?.Close();
    }
    /// <summary>
    /// Marker that starts each chunk; between refills the reader keeps that many trailing bytes.
    /// </summary>
    private static readonly byte[] ChunkHeader = new byte[]{0, 0, 0, 156, 0, 0, 0, 176};
}
