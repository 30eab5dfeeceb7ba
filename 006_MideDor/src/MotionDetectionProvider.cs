/*
 * Reads the camera's motion-data HTTP stream and hands each received part, as ASCII text, to a
 * detection helper. The helper reports through OnMotionDetected and OnNoMotionDetected. It is
 * created in OpenStream before the base class starts reading, and freed in ClearSources.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Basic.Data;

using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.QBOR.Models.Detection;
// The camera's multipart motion-data stream (a path, the parts' boundary, each part handed on) is 003's
// HttpStreamProviderBase, as the other event streams are.
using EventStreamBase = HttpStreamProviderBase;

internal class MotionDetectionProvider : EventStreamBase
{
    private QBOR_WN200HD_DetectionHelper detectionHelper;

    public MotionDetectionProvider(
        ConnectionParameters conParams,
        SubStreamParameters subParams
        )
        : base(conParams, subParams)
    {
        // Stores the ASCII bytes of "--ipcammdb" in the base buffer's Payload before any stream is
        // opened.
        buffer.Payload = System.Text.Encoding.ASCII.GetBytes("--ipcammdb");
    }

    protected override string GetMediaPath()
    {
        return "/motion/modata.cgi?group=0";
    }

    protected override bool OpenStream(CancellationToken b)
    {
        this.detectionHelper = new QBOR_WN200HD_DetectionHelper(
            this.conParams,
            OnMotionDetected,
            OnNoMotionDetected
        );
        // The helper is ready before base.OpenStream starts delivering chunks to ProcessChunk.
        this.detectionHelper.Initialize();

        return base.OpenStream(b);
    }

    protected override void ClearSources()
    {
        // Base sources are released first; the null check then makes repeated calls harmless.
        base.ClearSources();
        if (this.detectionHelper == null)
        {
            return;
        }
        this.detectionHelper.FreeResources();
        this.detectionHelper = null;
    }

    protected override void ProcessChunk(ByteDataChunk b, string c, Dictionary<string, string> e)
    {
        // Decodes only the chunk's slice, Length bytes from BeginOffset, not the whole buffer.
        string r = System.Text.Encoding.ASCII.GetString(b.Buffer, b.BeginOffset, b.Length);
        this.detectionHelper.ProcessDetectionData(r);
    }
}
