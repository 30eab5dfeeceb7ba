/// <summary>
/// Plate event provider whose detector is a PlateRecognitionSession built from the connection
/// parameters and Credentials2.
/// </summary>
internal class PlateSubStreamProvider : PlateEventProvider {
    public PlateSubStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    protected override PlateDetectorBase CreateDetector() {
        return new PlateRecognitionSession(conParams, Credentials2);
    }
}
