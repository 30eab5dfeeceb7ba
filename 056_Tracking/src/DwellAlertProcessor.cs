/*
 * Raises an alert when a track has stayed in the zone longer than the configured time. The time is
 * measured from the start of the unbroken run of in-zone points to one of the latest points, with
 * at most one event per Process call.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis.TrackerNS;

using Alrelin.ZalraRo;

internal class DwellAlertProcessor : AlertProcessorBase
{
    private readonly long _dwellTimeTicks;
    public DwellAlertProcessor(AlertSettings settings, Guid channelGuid) : base(settings, channelGuid)
    {
      if (settings.Points.Count < 3)
        throw new ArgumentException("settings.Points.Count < 3");

      // Scaled by 10,000,000, the number of 100-ns ticks per second, so a Time of 5 gives
      // 50,000,000.
      _dwellTimeTicks = settings.Time * 10000000;
    }
    public override void Process(OneTrackBuilder builder)
    {
      List<BlobEx> list = builder.TrackList;

      long prevAlertTime = GetPrevAlertTime(builder);

      // Only the last four track points are tried, newest first; for example, 10 points checks
      // indices 9 down to 6.
      int listMinIndex = Math.Max(0, list.Count - 3-1);
      for (int i = list.Count - 1; i >= listMinIndex; i--)
      {
        var blobEx = list[i];

        if (!ProcessSize(blobEx))
          continue;

        if (!IsPointInZone(blobEx))
          continue;


        BlobEx stoppedBlobEx = null;
        int firstIndex = Math.Max(list.Count - 1, i - 1);
        for (int j = firstIndex; j >= 0; j--)
        {
          var prevBlobEx = list[j];
          if (IsPointInZone(prevBlobEx))
            stoppedBlobEx = prevBlobEx;
          else
            break;
        }

        if (stoppedBlobEx == null)
          continue;

        if (blobEx.Blob.time - stoppedBlobEx.Blob.time > _dwellTimeTicks)
        {
          // The age test here is strict, unlike in DefaultAlertProcessor, so a previous alert
          // exactly MaxAlertAge old does not set the alarm flag.
          bool needAlarm = prevAlertTime == -1 || (blobEx.Blob.time - prevAlertTime) > MaxAlertAge;
          GenerateEventInternal(blobEx, needAlarm);

          AddAlertInfo(builder, blobEx.Blob.time);
          return;
        }
      }
    }
  }
