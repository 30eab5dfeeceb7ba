/*
 * Provides an archive read loop and a cloud archive sub-stream that installs it in its
 * constructor. ArchiveReadLoop keeps calling ReadOnce while the stop flag stays false; in this
 * loop only HandleEndOfArchive receives that flag. Cleanup runs after every pass. The sub-stream
 * polls once a second. When a fragment is about to end and a gap follows it, the sub-stream moves
 * its start time to the next fragment and asks for a restart.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices.Storage.Archive;

internal class ArchiveReadLoop : ArchiveReadLoopBase
{
    private bool _isFirstRead;

    public override void RunLoop(CancellationToken b, out bool c)
    {
        c = false;
        _isFirstRead = true;
        while (!c)
        {
            try
            {
                ReadOnce(b);
            }
            catch (EndOfArchiveException)
            {
                HandleEndOfArchive(ref c);
            }
            catch (ThreadAbortException)
            {
                // The flag is reset before rethrowing, so the finally block's Cleanup also calls
                // Reader.Stop before Release.
                _isFirstRead = true;
                throw;
            }
            finally
            {
                Cleanup();
            }
        }
    }

    protected override void ReadOnce(CancellationToken b)
    {
        base.PrepareRead(b);

        // The reader is started only on the first pass of a RunLoop call. Later passes go straight
        // to ReadNext.
        if (_isFirstRead)
        {
            Reader.Start();
            _isFirstRead = false;
        }

        Reader.ReadNext(b);
    }

    protected override void Cleanup()
    {
        // After a normal read the flag is false, so only Release runs. Stop runs only if the
        // reader was not started in this pass or an abort reset the flag.
        if (_isFirstRead)
        {
            Reader.Stop();
        }

        Reader.Release();
    }
}

internal class
    LTV_IUI_370_Z12ia_CloudArchiveSubStream : PsiaArchiveStream
{
    public LTV_IUI_370_Z12ia_CloudArchiveSubStream(ConnectionParameters conParams,
        ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        ReadLoop = new ArchiveReadLoop();
    }

    protected override PsiaChannelProvider CreateStreamInfo()
    {
        return new DynamicStreamingSubStream(conParams, null);
    }

    protected override void ResetState()
    {
    }

    protected override TimeSpan GetPollInterval()
    {
        return TimeSpan.FromSeconds(1d);
    }

    protected override void CheckArchiveBoundary(Gardalor.Frames.Video.RawVideoFrame b)
    {
        // Within the last second of a fragment, if the next fragment does not begin where this one
        // ends, the stream restarts at the next fragment's start. The last fragment has no next
        // fragment and is left as is.
        if (CurrentFragmentIndex + 1 < Fragments.Count() && CurrentTime >= Fragments[CurrentFragmentIndex].EndTime.AddSeconds(-1d) && Fragments[CurrentFragmentIndex].EndTime != Fragments[CurrentFragmentIndex + 1].StartTime)
        {
            // Example: fragment 0 ends at 100 s and fragment 1 starts at 160 s. Once CurrentTime
            // reaches 99 s, the start time becomes 160 s and a restart is requested.
            ArchiveSubParams.StartTime = Fragments[CurrentFragmentIndex + 1].StartTime;
            ReadState.RestartRequested = true;
        }
    }
}
