/*
 * Defines the default native channel parameters and the static layer through which channels talk
 * to the native tracker library: library start-up, channel creation, parameter upload and
 * per-frame processing. ProcessImage submits a frame, then GetResult pulls back the group count
 * and, for each group, its description, blobs, optional raw blobs and contour, filling a
 * RecogResult. A non-success code from start-up, creation or upload becomes an exception.
 */
using System;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public class TrackerDefaults
{
    public const int DefaultGroupCapacity = 10;
    public const int DefaultHistoryLength = 5;

    public static LibChannelParamWrapper GetDefaultSettings()
    {
        LibChannelParamWrapper ret = new LibChannelParamWrapper();
        LibChannelParam param;
        
        // The struct local is declared without new, so C# requires each field to be assigned
        // before it is copied into the wrapper.
        param.minHeight = 4500;
        param.minWidth = 4500;
        param.maxHeight = 13500;
        param.maxWidth = 13500;
        param.maxSpeedX = 60000;
        param.maxSpeedY = 60000;
        
        param.needDebugPaint = 0;
        param.flags = 0;
        param.imageWidth = -1;
        param.imageHeight = -1;
        param.trackerType = 0;

        ret.param = param;

        return ret;
    }
}
//Функции библиотеки верхнего уровня
public static class TrackerInterop
{
    
    public static void InitializeLibrary()
    {
        try
        {
            ChannelErrors libret = RcoreNativeMethods.f19();
            // On failure the error code is passed to f20 and then appended to the thrown
            // exception's message.
            if (libret != ChannelErrors.ChanneErrors_Success)
            {
                RcoreNativeMethods.f20((int)libret);
                throw new ApplicationException("Îøèáêà èíèöèàëèçàöèè òðåêèíãà "+libret);
            }
        }
        catch (EntryPointNotFoundException)
        {
            throw;
        }
        catch (Exception )
        {
            throw;
        }
    }

    public static void CreateChannel(ref IntPtr handle, int width, int height, bool internalImage, bool debugIface)
    {
        // f22 is called on the handle before f21 receives the options; channelNumber is always 0
        // and each bool is passed as 1 or 0.
        RcoreNativeMethods.f22(ref handle);

        ChannelOptions options;
        options.channelNumber = 0;
        options.height = height;
        options.internalImage = internalImage ? (ushort) 1 : (ushort) 0;
        options.debugIface = debugIface ? (ushort) 1 : (ushort) 0;
        options.width = width;

        ChannelErrors ret = RcoreNativeMethods.f21(ref handle, ref options);
        if (ret != ChannelErrors.ChanneErrors_Success)
            throw new Exception("Íå óäàëîñü èíèöèàëèçèðîâàòü êàíàë. Êîä îøèáêè " + ret);
    }

    static void GetResult(ref IntPtr handle, Int64 time, bool needAllTracksOnClose, RecogResult res, bool needAllTracksRt)
    {
        GroupsCount cnt = new GroupsCount();
        cnt.needCheckCallbackParams = needAllTracksOnClose ? (ushort) 1 : (ushort) 0;
        RcoreNativeMethods.f2(ref handle, ref cnt);
        res.intensityMode = cnt.intensityMode;
        res.needCheckParams = cnt.needCheckCallbackParams;
        res.firstTime = cnt.firstTime;

        for (int i = 0; i < cnt.groupsCount; i++)
        {
            GroupDescription dsc;
            dsc = new GroupDescription();
            RcoreNativeMethods.f3(ref handle, ref dsc, cnt.groupsCount);

            Blob obj = new Blob();
            GroupDescriptionEx gDsc = new GroupDescriptionEx(dsc, time);
            
            // In this mode the blobs read by f4 are not kept; each raw blob from f5 is added both
            // as an object and as a raw object.
            if (FeatureFlags.NeedAllObjectsOnRt)
            {
                for (int j = 0; j < dsc.blobCount; j++)
                {
                    RcoreNativeMethods.f4(ref handle, ref obj, dsc.id, j);
                }
                for (int j = 0; j < dsc.fullRawBlobsCount; j++)
                {
                    RcoreNativeMethods.f5(ref handle, ref obj, dsc.id, j);
                    BlobEx bb = new BlobEx(ref obj);
                    gDsc.AddObject(bb);
                    gDsc.AddRawObject(bb);
                }
            }
            else
            {
                for (int j = 0; j < dsc.blobCount; j++)
                {
                    RcoreNativeMethods.f4(ref handle, ref obj, dsc.id, j);
                    BlobEx obj2 = new BlobEx(ref obj);
                    gDsc.AddObject(obj2);

                }
                // Otherwise raw blobs are fetched only when real-time tracks are requested or the
                // group carries the NormalizedBlobs flag.
                if (needAllTracksRt || gDsc.IsFlagRaised(TrackFlagsBitIndex.NormalizedBlobs))
                {
                    for (int j = 0; j < dsc.fullRawBlobsCount; j++)
                    {
                        RcoreNativeMethods.f5(ref handle, ref obj, dsc.id, j);
                        BlobEx bb = new BlobEx(ref obj);
                        gDsc.AddRawObject(bb);
                    }
                }
            }
            gDsc.Contour.Clear();
            // The contour is stored flat as x,y pairs, so a contour of 3 points yields 6 integers.
            for (int j = 0; j < dsc.contourLenght; j++)
            {
                int x, y;
                RcoreNativeMethods.f6(ref handle, out x, out y);
                gDsc.Contour.Add(x);
                gDsc.Contour.Add(y);
            }
            res.AddGroup(gDsc);
        }
    }

    public static void SetParams(ref IntPtr handle, LibChannelParamWrapper param)
    {
        LibChannelParam wrp = param.param;
        // Flags from the wrapper are discarded and replaced by 2; this changes a local copy of the
        // struct, so param.param keeps its own flags.
        wrp.flags = 0;
        wrp.flags |= 2; //NEED INTENSITY MODE.
        ChannelErrors ret = RcoreNativeMethods.f24(ref handle, ref wrp);
        if (ret != ChannelErrors.ChanneErrors_Success)
        {
            DiagnosticLog.Write("Ôóíêöèÿ SetParams âîçâðàòèëà êîä îøèáêè " + ret.ToString());
            throw new Exception("Íå óäàëîñü óñòàíîâèòü ïàðàìåòðû êàíàëà");
        }
    }
    
    public static void ProcessImage(ref IntPtr handle, ref DetectionInfo info, long time, RecogResult res, bool needAllTracksonClose, bool needAllTracksRealTime)
    {
        RcoreNativeMethods.f13(ref handle, ref info);
        GetResult(ref handle, time, needAllTracksonClose, res, needAllTracksRealTime);
    }

    /// <summary>
    /// Reads results without submitting a new frame, with all tracks requested both on close and in
    /// real time.
    /// </summary>
    public static void GetAllTracksOnClose(ref IntPtr handle, Int64 time, RecogResult res)
    {
        GetResult(ref handle, time, true, res, true);
    }
}
