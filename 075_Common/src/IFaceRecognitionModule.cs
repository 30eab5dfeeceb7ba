/*
 * Declares a disposable recognition engine, configured by name and settings and given lower and
 * upper limits, that hands out its index storage, serializer and analyzer.
 */
using FaceRecognition.Common;
using FaceRecognition.Settings;

public interface IFaceRecognitionModule : System.IDisposable
{
    void Configure(string name, FaceSettings settings);
    void SetLimits(int lowerLimit, int upperLimit);
    IFaceIndexStorage GetStorage();
    IIndexSerializer GetIndexSerializer();
    IFaceAnalyzer GetAnalyzer();
    bool IsReady { get; }
    bool IsRecordCountLimited { get; }
}
