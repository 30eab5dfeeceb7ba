using System;
using System.Collections.Generic;
using Gardalor.Analysis.TrackerNS;

/// <summary>
/// The alert on an object entering the alert zone (AlertOnEnterForZone): a track whose place was outside the zone
/// (Points, at least three) and now is inside, with an object within the alert's sizes, raises the alert once for
/// that entry.
/// </summary>
internal class ZoneEnterAlertProcessor : AlertProcessorBase
{
    public ZoneEnterAlertProcessor(AlertSettings settings, Guid channelGuid)
      : base(settings, channelGuid)
    {
        if (settings.Points.Count < 3)
            throw new ArgumentException("settings.Points.Count < 3");
    }

    public override void Process(OneTrackBuilder builder)
    {
        List<BlobEx> list = builder.TrackList;
        if (list.Count < 2)
            return;
        BlobEx current = list[list.Count - 1];
        BlobEx previous = list[list.Count - 2];
        if (!ProcessSize(current) || !IsPointInZone(current) || IsPointInZone(previous))
            return;
        long prevAlertTime = GetPrevAlertTime(builder);
        bool needAlarm = prevAlertTime == -1 || current.Blob.time - prevAlertTime >= MaxAlertAge;
        GenerateEventInternal(current, needAlarm);
        AddAlertInfo(builder, current.Blob.time);
    }
}
