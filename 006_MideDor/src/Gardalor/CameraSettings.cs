/// <summary>
/// The stream drivers' limit of predicted frames between two key frames (13 out files compare their GOV counter with
/// CameraSettings.MaxGovSize and throw "GOV too large" past it); value 30 as the drivers' comments give it.
/// Not static: other out files (BDSeriesArchiveSourceManager, EnotevoRawCamDevCon, DLinkFrameProviderBase) hold a CameraSettings
/// as a video parser/codec (CreateVideoCodec), members this class does not have.
/// </summary>
public class CameraSettings
{
    public const int MaxGovSize = 30;
}
