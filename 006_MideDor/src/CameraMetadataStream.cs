/*
 * Requests metadata at the URL built by an AxisCameraDevice created once in the constructor, and
 * passes each received chunk to MetadataDispatcher with an inherited member.
 */
using System.Collections.Generic;

using Basic.Data;

public class CameraMetadataStream : ArchiveSubStreamBase
{
    private readonly AxisCameraDevice m_cameraDevice;

    public CameraMetadataStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.m_cameraDevice = new AxisCameraDevice(conParams, subParams);
    }

    protected override string GetRequestPath()
    {
        return this.m_cameraDevice.BuildStreamUrl();
    }

    protected override void OnMetadataReceived(ByteDataChunk data, string contentType, Dictionary<string, string> headers)
    {
        // The content type and headers are ignored; only the raw chunk is forwarded.
        MetadataDispatcher._FvyCeFUPEXiytpSSUDK9mqgymFP(data, true, this._EsKZlnCsRm6F4tq3W5NoEeh293H);
    }
}
