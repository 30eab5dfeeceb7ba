using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Graphics;


public class HeatMapImageProvider : HeatMapLayer
{
    private readonly IArchiveEventsReader _archiveEvents;
    private readonly IPluginsConfigReader _config;
    private EventQuery _mySettings;
    private bool _frameChanged;
    private readonly ArchiveIntervalProvider _archiveIntervalProvider;

    // ReSharper disable once InconsistentNaming
    private readonly Guid bckEventTypeId = new Guid("FD3429DE-17BF-40E6-B30D-B1B04811926A");

    public HeatMapImageProvider(
        IArchiveEventsReader eventsReader, 
        ArchiveIntervalProvider archiveIntervalProvider,
        IPluginsConfigReader config,
        HeatMapLayer previous,
        EventQuery settings
        )
    {
        previousLayer = previous;
        _archiveEvents = eventsReader;
        _archiveIntervalProvider = archiveIntervalProvider;
        _config = config;
        _mySettings = settings;
        _frameChanged = true;
    }

    public void SetRequest(EventQuery settings)
    {
        // Requests are compared by reference, so an equal but new EventQuery object still triggers
        // a redraw.
        if (settings == null || settings == _mySettings) return;

        _mySettings = settings;
        _frameChanged = true;
        needsRedraw = true;
    }

    protected override void Render()           
    {
        if (_frameChanged)
        {
            // The archive is queried in UTC.
            var startDateTime = _mySettings.StartTime.ToUniversalTime();
            var endDateTime = _mySettings.EndTime.ToUniversalTime();
            PicBox = GetFrameForBackground(startDateTime, endDateTime, _mySettings.CameraId);
            
            var rotationMode = GetChannelRotationMode(_config, _mySettings.CameraId);
            PicBox = RotateImage(PicBox, rotationMode);                         

            _frameChanged = false;
        }
        needsRedraw = false;
    }

    private ArchiveTimeRange GetArchiveTimeRange(Guid cameraId, DateTime timestamp)
    {
        var start = DateTime.MinValue;
        var end = DateTime.MaxValue;
        var sourceId = default(Guid);

        // Without an interval provider the range is unbounded, so neither the clamp nor the
        // coverage check below ever rejects a request.
        if (_archiveIntervalProvider == null)
            return new ArchiveTimeRange(cameraId, start, end, sourceId);

        var cameras = new List<Guid> { cameraId };
        var from = timestamp.AddDays(-1);
        var to = timestamp.AddDays(1);
        // Blocks on the asynchronous call. Only intervals within one day either side of the
        // timestamp are considered.
        var intervals = _archiveIntervalProvider.GetArchiveIntervalsAsync(cameras, from, to).Result;

        if (intervals.Count == 0)
            return null;

        // The range runs from the start of the first interval to the end of the last one, with any
        // gaps in between included.
        return new ArchiveTimeRange(cameraId, intervals[0].StartArchiveDateTime, intervals[intervals.Count - 1].EndArchiveDateTime, sourceId);
    }

    private Bitmap GetFrameForBackground(DateTime startDateTime, DateTime endDateTime, Guid cameraId)
    {
        try
        {
            int width, height, stride, bitsPerPixel;
            byte[] data;
            DateTime? actualTime;

            // For example, 10:00 to 12:00 gives 11:00.
            var middleTimestamp = startDateTime.AddSeconds((endDateTime - startDateTime).TotalSeconds / 2.0);
            var range = GetArchiveTimeRange(cameraId, middleTimestamp);
            if (range == null) return new Bitmap(1, 1);

            // кадр берём внутри доступного диапазона архива
            if (middleTimestamp > range.GetEndTime())
                middleTimestamp = range.GetEndTime();
            if (middleTimestamp < range.GetStartTime())
                middleTimestamp = range.GetStartTime();

            _archiveEvents.FindVideoFrameNearest(cameraId, middleTimestamp, out width, out height, out stride,
                out bitsPerPixel, out data, out actualTime, ArchiveFrameSearchDirection.AtOrAfter);

            // A request that lies wholly outside the archive range gets a 1x1 placeholder, even
            // though a frame was already fetched.
            if (startDateTime > range.GetEndTime() || endDateTime < range.GetStartTime())
                return new Bitmap(1, 1);

            return ByteArrayToBitmap(data, width, height, stride);
        }
        catch (Exception e)
        {
            Logger.TraceError(e, "Ошибка при получении архивного кадра для отчета тепловых карт.");
        }
        return new Bitmap(1, 1);
    }


    // transform 8 bit to 24 bit
    private Bitmap ByteArrayToBitmap(byte[] pic, int w, int h, int stride)
    {
        PixelFormat pixelFormat = PixelFormat.Format24bppRgb;
       
        // A stride of no more than two bytes per pixel is taken as 8-bit grayscale. Each byte is
        // repeated as B, G and R, so any row padding is expanded as well.
        if (stride <= w * 2)
        {
            // если бит на пиксель <= 2 байт - то это точно 8 бит. Преобразуем в 24
            var pic24 = new byte[pic.Length * 3];
            int i = 0, j = 0;
            
            while (i < pic.Length)
            {
                pic24[j] = pic[i];          // B
                pic24[j + 1] = pic[i];      // G
                pic24[j + 2] = pic[i];      // R
                ++i; j += 3;
            }
            pic = pic24;
        }
        else
        {
            pixelFormat = PixelFormat.Format24bppRgb;

            // нужно понять с схемой, т.к. 24 или 32 бита, если да, то как
            // в этой ситуации стандарт и нестанартное нас не сильно беспокоит
            // мы должны нарисовать картинку и ее корректно отобразить
            // поэтому просто получаем среднее арифметическое от R G B, которые для чб одинаковы
            var pic24 = new byte[pic.Length];
            
            for (var y = 0; y < h; ++y)
                for (var x = 0; x < w; ++x)
                {
                    // Each source pixel is stride / w bytes wide, and only its first three bytes
                    // are averaged; the result is written 3 bytes per pixel.
                    var pointOffset = (y*stride) + (x*3);
                    var sourceOffset = (y*stride) + (x*(stride / w));

                    var intensity = ((double)pic[sourceOffset + 0] +
                                     pic[sourceOffset + 1] +
                                     pic[sourceOffset + 2]) / (double)3.0;

                    pic24[pointOffset + 0] = (byte)intensity; //B
                    pic24[pointOffset + 1] = (byte)intensity; //G
                    pic24[pointOffset + 2] = (byte)intensity; //R
                }

            pic = pic24;
        }
        
        var bmp = new Bitmap(w, h, pixelFormat);
        
        // блокируем кадр, дабы запихнуть в него данные
        var bmpData = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, pixelFormat);
        
        //  перегоняет кадр в битовую карту
        int picStride = stride <= w * 2 ? stride * 3 : stride;
        for (int y = 0; y < h && y * picStride < pic.Length; y++)
            Marshal.Copy(pic, y * picStride, bmpData.Scan0 + y * bmpData.Stride,
                Math.Min(Math.Min(picStride, bmpData.Stride), pic.Length - y * picStride));

        bmp.UnlockBits(bmpData);

        return bmp;
    }
}
