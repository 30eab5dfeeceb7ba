/*
 * Builds the background picture for a heat map report: the archive frame nearest to the request's
 * start time on its channel is turned into a GDI+ bitmap and rotated to match the channel's
 * archive stream setting. SetRequest records a new request. The inherited GetBitmap calls
 * Generate, which fetches and converts a frame only when the request has changed, so refreshes
 * triggered through the layer chain reuse the existing bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;

public class ArchiveBackgroundLayer : ImageLayer
{
    private readonly IArchiveEventsReader _heatMapModelLogicSearching;
    private readonly IPluginsConfigReader _pluginsConfigReader;

    private HeatMapSearchCriteria _request;
    /// <summary>
    /// Starts true so the first Generate fetches a frame, and only SetRequest sets it again.
    /// </summary>
    private bool _regenerateRequired = true;

    public ArchiveBackgroundLayer(IArchiveEventsReader heatMapModelLogicSearching,
                                  IPluginsConfigReader pluginsConfigReader, 
                                  ImageLayer parent, 
                                  HeatMapSearchCriteria request)
    {
        _heatMapModelLogicSearching = heatMapModelLogicSearching;
        _pluginsConfigReader = pluginsConfigReader;
        parentLayer = parent;
        _request = request;
        
        _regenerateRequired = true;
    }

    public void SetRequest(HeatMapSearchCriteria value)
    {
        if (value == null)
            return;
        if (value == _request)
            return;

        _request = value;
        needsRefresh = true;
        _regenerateRequired = true;
    }

    protected override void Generate()
    {
        if (_regenerateRequired)
        {
            // If the fetch fails, this yields null and RotateImage passes the null through. The
            // flag below still clears, so no retry happens until a different request is set.
            OutputBitmap = getArchiveFrame(_request.FromTime, _request.ChannelId);

            var rotationMode = GetChannelRotationMode(_pluginsConfigReader, _request.ChannelId);

            OutputBitmap = RotateImage(OutputBitmap, rotationMode);

            _regenerateRequired = false;
        }
        needsRefresh = false;
    }

    private Bitmap getArchiveFrame(DateTime dateTime, Guid channelGuid)
    {
        try
        {
            int width, height, stride, bitPerPixel;
            byte[] frameData;
            DateTime? frameTime;
            _heatMapModelLogicSearching.FindVideoFrameNearest(channelGuid, dateTime, out width, out height, out stride, out bitPerPixel, out frameData, out frameTime);

            return CreateImage(frameData, width, height, stride);
        }
        catch (Exception e)
        {
            LogHelper.LogException(e, "Ошибка при получении архивного кадря для отчета тепловых карт.");
        }
        return null;
    }

    private Bitmap CreateImage(byte[] source, int width, int height, int stride)
    {
        PixelFormat pf = PixelFormat.Format24bppRgb;

        // A stride of at most two bytes per pixel is treated as one luma byte per pixel. For
        // example, width 640 with stride 640 expands each 640-byte row into 1920 bytes, which is
        // exactly one 24bpp row.
        if (stride <= width * 2)
        {
            // однолуматные кадры дополняем до трехлуматных дублированием.
            pf = PixelFormat.Format24bppRgb;
            byte[] buffer = new byte[source.Length * 3];
            int src = 0;
            int dst = 0;
            while (src < source.Length)
            {
                buffer[dst] = source[src];
                buffer[dst + 1] = source[src];
                buffer[dst + 2] = source[src];
                src++;
                dst += 3;
            }
            source = buffer;
        }

        // Four or more bytes per pixel are copied as 32bpp ARGB. Anything in between, such as
        // stride 1920 for width 640, stays 24bpp and is copied unchanged.
        if (stride >= width * 4)
        {
            // четлуматные кадры
            pf = PixelFormat.Format32bppArgb;
        }

        var bmp = new Bitmap(width, height, pf);
        var bData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, pf);

        // Copies row by row, each row clipped to the bitmap's own row length, so the copy stays
        // inside the locked buffer.
        int sourceStride = stride <= width * 2 ? stride * 3 : stride;
        // After grey expansion, each source row is three times the original stride. The loop stops
        // early if the source runs out of rows, and a final partial row copies only the bytes that
        // remain.
        for (int y = 0; y < height && y * sourceStride < source.Length; y++)
            Marshal.Copy(source, y * sourceStride, bData.Scan0 + y * bData.Stride,
                Math.Min(Math.Min(sourceStride, bData.Stride), source.Length - y * sourceStride));

        bmp.UnlockBits(bData);

        return bmp;
    }
}
