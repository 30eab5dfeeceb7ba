/*
 * Wraps the native rcore calls for one tracking channel: library start-up, channel creation,
 * parameter upload, passing a frame's detection data in and reading the tracking result back into
 * a RecogResult. TrackerChannel uploads parameters through SetParams before its first
 * ProcessImage. GetAllTracksOnClose reads the result the same way as ProcessImage, with both
 * track-collection switches forced on. The setup calls turn any native code other than NoError
 * into an exception, while the per-frame native reads return nothing that is checked.
 */
using System;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public static class ChannelInterop
{
    public static void InitializeTracker()
    {
        try
        {
            // The native return code is checked first; on failure it is passed to ReportErrorCode
            // and then raised as an ApplicationException that names the enum value.
            ChannelErrors error = NativeRcore.InitializeLibrary();
            if (error != ChannelErrors.NoError)
            {
                NativeRcore.ReportErrorCode((int)error);
                throw new ApplicationException("Ошибка инициализации трекинга " + error);
            }
        }
        catch (EntryPointNotFoundException)
        {
            // Both handlers rethrow unchanged, so a missing native export and any other failure
            // reach the caller with their original stack.
            throw;
        }
        catch (Exception)
        {
            throw;
        }
    }
    public static void CreateChannel(ref IntPtr handle, int width, int height,
            bool internalImage, bool debug)
    {
        // The handle passed in is cleared through native code before a new channel is initialised
        // into the same ref, and the channel number is always 0.
        NativeRcore.ClearChannelHandle(ref handle);
        ChannelOptions opt = new ChannelOptions();
        opt.channelNumber = 0;
        opt.height = height;
        opt.width = width;
        // Native code takes these switches as ints, so true becomes 1 and false becomes 0.
        opt.internalImage = internalImage ? 1 : 0;
        opt.debugIface = debug ? 1 : 0;
        ChannelErrors err = NativeRcore.InitChannel(ref handle, ref opt);
        if (err != ChannelErrors.NoError) throw new Exception("Не удалось инициализировать канал. Код ошибки " + err);
    }

    /// <summary>
    /// Обработка результата алгоритма.
    /// </summary>
    /// <param name="res">Результат трекинга.</param>
    private static void GetResult(ref IntPtr handle, long time,
            bool needAllTracksOnClose, RecogResult res, bool needAllTracksRt)
    {
        GroupsCount cnt = new GroupsCount();
        // The same struct is input and output of GetGroupsCount, so res.needCheckParams copies
        // whatever value the call leaves in it, not necessarily the requested flag.
        cnt.needCheckCallbackParams = needAllTracksOnClose ? 1 : 0;
        //получаем все группы
        NativeRcore.GetGroupsCount(ref handle, ref cnt);
        res.intensityMode = cnt.intensityMode;
        res.needCheckParams = cnt.needCheckCallbackParams;
        res.firstTime = cnt.firstTime;
        // Each reported group becomes one GroupDescriptionEx stamped with the caller's time.
        for (int i = 0; i < cnt.groupsCount; i++)
        {
            //получаем описатель группы
            GroupDescription dsc = new GroupDescription();
            NativeRcore.GetGroupDescription(ref handle, ref dsc, cnt.groupsCount);
            // One Blob buffer is reused for every native read, and each BlobEx is constructed
            // right after the read that filled it.
            Blob blob = new Blob();
            GroupDescriptionEx gr = new GroupDescriptionEx(dsc, time);                
            //получаем blob-ы в группе
            if (NativeTracker.AllTracksFileExists)
            {
                // When the all-tracks file exists, raw blobs are added both as objects and as raw
                // objects.
                for (int j = 0; j < dsc.blobCount; ++j)
                {
                    NativeRcore.GetBlob(ref handle, ref blob, dsc.id, j);
                }
                for (int j = 0; j < dsc.fullRawBlobsCount; ++j)
                {
                    NativeRcore.GetRawBlob(ref handle, ref blob, dsc.id, j);
                    BlobEx blobEx = new BlobEx(ref blob);
                    gr.AddObject(blobEx);
                    gr.AddRawObject(blobEx);
                }
            }
            else
            {
                // Otherwise regular blobs become the group's objects.
                for (int j = 0; j < dsc.blobCount; ++j)
                {
                    NativeRcore.GetBlob(ref handle, ref blob, dsc.id, j);
                    BlobEx blobEx = new BlobEx(ref blob);
                    gr.AddObject(blobEx);
                }
                // Raw blobs are fetched only for real-time all-tracks requests or for groups
                // flagged TrackClosed.
                if (needAllTracksRt || gr.IsFlagRaised(TrackFlagsBitIndex.TrackClosed))
                {
                    for (int j = 0; j < dsc.fullRawBlobsCount; ++j)
                    {
                        NativeRcore.GetRawBlob(ref handle, ref blob, dsc.id, j);
                        BlobEx blobEx = new BlobEx(ref blob);
                        gr.AddRawObject(blobEx);
                    }
                }                    
            }

            // The contour is rebuilt as a flat list of alternating x and y values, so a
            // contourLenght of 3 gives six entries.
            gr.Contour.Clear();
            for (int j = 0; j < dsc.contourLenght; ++j)
            {
                int x, y;
                // No point index is passed, so points are taken in the order that successive
                // native calls return them.
                NativeRcore.GetContourPoint(ref handle, out x, out y);
                gr.Contour.Add((int)x);
                gr.Contour.Add((int)y);
            }
            res.AddGroup(gr);
        }
    }
    public static void SetParams(ref IntPtr handle,
        LibChannelParamWrapper param)
    {
        LibChannelParam libParam = param.param;
        // Flags is set to 2 before every upload, replacing whatever value the caller's parameters
        // held, such as 0 from ChannelDefaults.
        libParam.flags = 2;
        ChannelErrors error =
            NativeRcore.SetChannelParams(ref handle, ref libParam);
        if (error != ChannelErrors.NoError)
        {
            // The error code is logged through ErrorHub, because the exception thrown after it
            // does not carry the code.
            ErrorHub.ReportError(
                "Функция SetParams возвратила код ошибки " + error.ToString());
            throw new Exception("Не удалось установить параметры канала");
        }
    }

    public static void ProcessImage(ref IntPtr handle, ref DetectionInfo info, long time,
            RecogResult res, bool needAllTracksonClose, bool needAllTracksRealTime)
    {
        // Native processing must run before GetResult, which reads the groups this call produced.
        NativeRcore.ProcessDetectionInfo(ref handle, ref info);
        GetResult(ref handle, time, needAllTracksonClose, res, needAllTracksRealTime);
    }

    public static void GetAllTracksOnClose(ref IntPtr handle, long time, RecogResult res)
    {
        // Both switches are true, so raw blobs are fetched for every group.
        GetResult(ref handle, time, true, res, true);
    }
}
