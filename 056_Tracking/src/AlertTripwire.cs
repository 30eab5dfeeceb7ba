/*
 * Detects a tracked object crossing a two-point tripwire. The constructor requires exactly two
 * points and checks once for a flag file in the application path that selects the quarter-offset
 * crossing test. The override places the line's endpoints in Left/Top and Right/Bottom and sets
 * the direction mode; Process then walks consecutive positions after the last alert and raises one
 * saveable alert at the first qualifying crossing.
 */
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Alrelin.ZalraRo.Lib;
using System;
using System.Drawing;
using System.IO;

public class AlertTripwire : AlertProcessorBase
{
    private readonly bool _useSpecialLineCross;

    public AlertTripwire(Gardalor.Analysis.TrackerNS.AlertSettings settings, Guid channelGuid)
        : base(settings, channelGuid)
    {
        // The base constructor has already run _SetInternalSettings, which reads Points[0] and
        // Points[1] before this count check.
        if (settings.Points.Count != 2)
            throw new ArgumentException("settings.Points.Count != 2");

        string flagPath = Path.Combine(AppDataPaths.Current.AppPath, "LineCrossingHack");
        if (File.Exists(flagPath))
            _useSpecialLineCross = true;
        else
            _useSpecialLineCross = false;
    }

    /// <summary>
    /// Width and Height hold the second point minus the first, so Location's Right and Bottom
    /// become the second endpoint; e.g. points (0.2, 0.5) and (0.6, 0.5) give Left 13000, Right
    /// 39000 and Top and Bottom 32500, from which calcExactSettings fills the Scaled bounding box.
    /// </summary>
    protected override DetectionRequest _SetInternalSettings()
    {
        var setting = base._SetInternalSettings();
        var location = new Rectangle();
        location.X = (int)ToScaledUShort(this.Settings.Points[0].X);
        location.Y = (int)ToScaledUShort(this.Settings.Points[0].Y);
        location.Width = (int)ToScaledUShort(this.Settings.Points[1].X);
        location.Height = (int)ToScaledUShort(this.Settings.Points[1].Y);
        location.Width -= location.X;
        location.Height -= location.Y;
        setting.Location = location;

        if (this.Settings.Direction == Gardalor.Analysis.TrackerNS.Direction.Both)
            setting.Mode = RequestMode.LineCrossBoth;
        else if (this.Settings.Direction == Gardalor.Analysis.TrackerNS.Direction.FirstToSecond)
            setting.Mode = RequestMode.LineCrossDir1;
        else setting.Mode = RequestMode.LineCrossDir2;
        setting.calcExactSettings();

        return setting;
    }

    /// <summary>
    /// Direction is checked only once a crossing has been found, and not at all for Both.
    /// </summary>
    protected bool ProcessLineCrossInternal(ref Gardalor.Analysis.TrackerNS.Blob prev, ref Gardalor.Analysis.TrackerNS.Blob curr)
    {
        bool result;

        if (!_useSpecialLineCross)
        {
            result = base.ProcessLineCross(ref prev, ref curr);
        }
        else
        {
            result = base.ProcessLineCrossSpecial(ref prev, ref curr);
        }

        if (!result)
            return false;

        if (this.Settings.Direction == Gardalor.Analysis.TrackerNS.Direction.Both)
            return true;

        result = base.ProcessLineCrossDirection(ref prev, ref curr);

        return result;
    }

    /// <summary>
    /// Starts at the first position later than the previous alert and tests each consecutive pair,
    /// checking the size of the earlier blob; at the first crossing it alerts and stores the
    /// earlier blob's time, so the next call resumes at the later blob. When no position is later
    /// than the previous alert, startIndex stays 0 and the whole track is scanned again.
    /// </summary>
    public override void Process(Gardalor.Analysis.TrackerNS.OneTrackBuilder builder)
    {
        var list = builder.TrackList;
        var prevAlertTime = GetPrevAlertTime(builder);
        var startIndex = 0;

        if (prevAlertTime != -1)
        {
            for (Int32 n = 0; n < list.Count; ++n)
                if (list[n].Blob.time > prevAlertTime)
                {
                    startIndex = n;
                    break;
                }
        }

        // At least one pair of positions from startIndex is needed.
        if (startIndex >= list.Count - 1)
            return;

        var temp = list[startIndex];
        for (var i = startIndex + 1; i < list.Count; ++i)
        {
            var b = list[i];
            if (this.ProcessSize(temp) && this.ProcessLineCrossInternal(ref temp.Blob, ref b.Blob))
            {
                this.OnProcessLineCross(temp, b);
                this.AddAlertInfo(builder, temp.Blob.time);
                return;
            }
            temp = b;
        }
    }

    /// <summary>
    /// Alerts on the later blob and asks for the event to be saved.
    /// </summary>
    protected virtual void OnProcessLineCross(BlobEx prev, BlobEx curr)
    {
        this.GenerateEventInternal(curr, true);
    }
}
