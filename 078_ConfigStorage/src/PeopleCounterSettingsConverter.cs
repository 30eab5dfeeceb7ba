/*
 * Translates the people-counter analyst settings of a SecChannel to and from
 * RestPeopleCounterSettings. The settings live in AnalystsSettings as a serialized ChannelSettings
 * blob under the fixed analyst id, and the same id in AttachedAnalysts marks the analyst as on.
 * Reading returns fixed disabled defaults when the analyst is not attached; otherwise it
 * deserializes the stored blob or default settings, forces a single alert and maps it. Writing
 * either detaches the analyst, or deserializes, applies each non-null REST field to the single
 * alert with range checks, and serializes the result back.
 */
using System.Linq;
using System.Windows;
using System;
using System.Collections.Generic;

using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

using ConfigStorage.Rest.Configure;
using ConfigStorage.Rest.Configure.Objects.Channels.PeopleCounting;

internal class PeopleCounterSettingsConverter
{
    /// <summary>
    /// Key used both for attaching the analyst to the channel and for its stored settings blob.
    /// </summary>
    private static readonly Guid AnalystId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
    /// <summary>
    /// Shared converter for the IntervalInHours field in both directions.
    /// </summary>
    private readonly CountResetPeriodConverter _restViewProfileCountingResetPeriodMapping = new CountResetPeriodConverter();

    public RestPeopleCounterSettings ToRestPeopleCounterSettings(SecChannel secChannel)
    {
        // Attachment alone decides Enabled here: a stored blob is ignored while the analyst is
        // detached.
        if (!secChannel.AttachedAnalysts.Contains(AnalystId))
        {
            return new RestPeopleCounterSettings
                {
                    Enabled = false,
                    CountingMethod = RestPeopleCounterCountingMethod.SinglePeople,
                    ObjWidth = 0.3f,
                    ObjHeight = 0.3f,
                    LineBeginX = 0.05,
                    LineBeginY = 0.5,
                    LineEndX = 0.95,
                    LineEndY = 0.5,
                    CountingInversedDirection = false
                };
        }

        // Null blobs are skipped; if no usable blob exists, default settings are mapped instead.
        var peopleCounterSettings = secChannel.AnalystsSettings.
                            Where(pair => pair.Key == AnalystId && pair.Value != null).
                            Select(pair => ConfigSerializer.Deserialize<Gardalor.Analysis.TrackerNS.ChannelSettings>(pair.Value)).
                            FirstOrDefault() ?? Gardalor.Analysis.TrackerNS.ChannelSettings.GetDefaultSettings();

        // Must run before the mapping, which reads Alerts[0] and its two line points.
        RepairAlertSettings(peopleCounterSettings);

        return CreateDefaultRestPeopleCounterSettings(peopleCounterSettings);
    }

    public void ModifySecChannel(SecChannel secChannel, RestPeopleCounterSettings settings)
    {
        // Only an explicit false detaches the analyst and drops its stored settings.
        if (settings.Enabled == false)
        {
            secChannel.AnalystsSettings.Remove(AnalystId);
            secChannel.AttachedAnalysts.Remove(AnalystId);

            // UseAnalysts is cleared only when no other analyst stays attached to the channel.
            if (!secChannel.AttachedAnalysts.Any())
                secChannel.UseAnalysts = false;

            return;
        }

        var peopleCounterSettings = secChannel.AnalystsSettings.
            Where(pair => pair.Key == AnalystId && pair.Value != null).
            Select(pair => ConfigSerializer.Deserialize<Gardalor.Analysis.TrackerNS.ChannelSettings>(pair.Value)).FirstOrDefault();

        if (peopleCounterSettings == null)
        {
            // With nothing stored, the channel is changed only when Enabled is true; any other
            // value returns here without attaching the analyst.
            if (settings.Enabled != true)
                return;

            peopleCounterSettings = Gardalor.Analysis.TrackerNS.ChannelSettings.GetDefaultSettings();
        }
        
        if (!secChannel.AttachedAnalysts.Contains(AnalystId))
            secChannel.AttachedAnalysts.Add(AnalystId);
        // Attaching also turns the motion detector on; disabling the counter does not turn it back
        // off.
        if (!secChannel.IsMotionDetectorEnabled)
            secChannel.IsMotionDetectorEnabled = true;

        RepairAlertSettings(peopleCounterSettings);

        // After the repair there is exactly one alert, and every REST field below is applied to
        // it.
        var alert = peopleCounterSettings.Alerts[0];
        if (settings.ObjWidth != null)
        {
            // The value is written to the alert before it is checked. A throw here or below leaves
            // AnalystsSettings untouched, because serialization happens only at the end, but the
            // attachment and motion detector changes above already stay on secChannel.
            alert.ObjWidth_PC = settings.ObjWidth.Value;
            if (settings.ObjWidth < 0 || settings.ObjWidth > 1)
                throw new RestParsingException($"value of {nameof(settings.ObjWidth)} ({settings.ObjWidth}) should be from 0 to 1");
        }

        if (settings.ObjHeight != null)
        {
            alert.ObjHeight_PC = settings.ObjHeight.Value;
            if (settings.ObjHeight < 0 || settings.ObjHeight > 1)
                throw new RestParsingException($"value of {nameof(settings.ObjHeight)} ({settings.ObjHeight}) should be from 0 to 1");
        }

        // A point changes only when both of its coordinates are given; one coordinate alone is
        // ignored. Coordinates are fractions of the frame from 0 to 1.
        if (settings.LineBeginX != null && settings.LineBeginY != null)
        {
            alert.Points[0] = new Point(settings.LineBeginX.Value, settings.LineBeginY.Value);

            if (settings.LineBeginX < 0 || settings.LineBeginX > 1)
                throw new RestParsingException($"value of {nameof(settings.LineBeginX)} ({settings.LineBeginX}) should be from 0 to 1");
            if (settings.LineBeginY < 0 || settings.LineBeginY > 1)
                throw new RestParsingException($"value of {nameof(settings.LineBeginY)} ({settings.LineBeginY}) should be from 0 to 1");
        }

        if (settings.LineEndX != null && settings.LineEndY != null)
        {
            alert.Points[1] = new Point(settings.LineEndX.Value, settings.LineEndY.Value);

            if (settings.LineEndX < 0 || settings.LineEndX > 1)
                throw new RestParsingException($"value of {nameof(settings.LineEndX)} ({settings.LineEndX}) should be from 0 to 1");
            if (settings.LineEndY < 0 || settings.LineEndY > 1)
                throw new RestParsingException($"value of {nameof(settings.LineEndY)} ({settings.LineEndY}) should be from 0 to 1");
        }

        // The check compares the resulting points, including one left unchanged: setting only the
        // begin to (0.5, 0.5) while the stored end is (0.5, 0.5) throws.
        if ((settings.LineBeginX != null || settings.LineEndX != null) && alert.Points[0].Equals(alert.Points[1]))
            throw new RestParsingException("line parameters is incorrect, because begin and end of line are equals");

        if (settings.CountingMethod != null)
        {
            // Every value other than SinglePeople maps to Mixed.
            alert.PCMethod = settings.CountingMethod == RestPeopleCounterCountingMethod.SinglePeople
                                 ? PeopleCountingMethod.Direct
                                 : PeopleCountingMethod.Mixed;
        }

        if (settings.CountingInversedDirection != null)
            alert.IsFirstDirectionEnter_PeopleCounting = !settings.CountingInversedDirection.Value;

        if (settings.UseChannelResetCounterSettings != null)
            peopleCounterSettings.UseChannelResetCounterSettings = settings.UseChannelResetCounterSettings.Value;

        // Reset time and interval are applied only while channel reset settings are on after the
        // update above; otherwise those two REST fields are ignored.
        if (peopleCounterSettings.UseChannelResetCounterSettings)
        {
            if (settings.ZeroCountingTimeUTC != null)
                peopleCounterSettings.ZeroCountingTimeLocal = settings.ZeroCountingTimeUTC.Value.ToLocalTime();

            if (settings.IntervalInHours != null)
                peopleCounterSettings.CountingPeriodType = _restViewProfileCountingResetPeriodMapping.ToCountResetPeriodType(settings.IntervalInHours.Value);
        }

        if (settings.Sensitivity != null)
        {
            // Enum.IsDefined rejects numeric values that have no named member.
            if (!Enum.IsDefined(typeof(OpticalFlowSensitivity), settings.Sensitivity.Value))
                throw new RestParsingException($"Value for Sensitivity is not valid");

            alert.OFSensitivity = settings.Sensitivity.Value;
        }

        if (settings.PeopleCountingVariant != null)
        {
            if (!Enum.IsDefined(typeof(PeopleCountingVariant), settings.PeopleCountingVariant.Value))
                throw new RestParsingException($"Value for PeopleCountingVariant is not valid");

            alert.PCVariant = settings.PeopleCountingVariant.Value;
        }

        if (settings.ProcessFullFrame != null)
            alert.FullFrameOpticalFlow = settings.ProcessFullFrame.Value;

        // The whole settings object is serialized and replaces any earlier blob, and UseAnalysts
        // is set because an analyst is now attached.
        byte[] peopleCounterSettingsMessagePackBinary = ConfigSerializer.Serialize(peopleCounterSettings);
        secChannel.AnalystsSettings[AnalystId] = peopleCounterSettingsMessagePackBinary;
        secChannel.UseAnalysts = true;
    }

    /// <summary>
    /// Maps the given settings with Enabled set to true, turning the stored local reset time into
    /// UTC and the period type into hours.
    /// </summary>
    private RestPeopleCounterSettings CreateDefaultRestPeopleCounterSettings(Gardalor.Analysis.TrackerNS.ChannelSettings channelSettings)
    {
        var alert = channelSettings.Alerts[0];
        var restPeopleCounterSettings = new RestPeopleCounterSettings
        {
            Enabled = true,
            ObjWidth = alert.ObjWidth_PC,
            ObjHeight = alert.ObjHeight_PC,
            LineBeginX = alert.Points[0].X,
            LineBeginY = alert.Points[0].Y,
            LineEndX = alert.Points[1].X,
            LineEndY = alert.Points[1].Y,
            CountingMethod = alert.PCMethod == PeopleCountingMethod.Direct
                                 ? RestPeopleCounterCountingMethod.SinglePeople
                                 : RestPeopleCounterCountingMethod.ManyPeople,
            CountingInversedDirection = !alert.IsFirstDirectionEnter_PeopleCounting,
            PeopleCountingVariant = alert.PCVariant,
            Sensitivity = alert.OFSensitivity,
            ProcessFullFrame = alert.FullFrameOpticalFlow,
            ZeroCountingTimeUTC = channelSettings.ZeroCountingTimeLocal.ToUniversalTime(),
            IntervalInHours = _restViewProfileCountingResetPeriodMapping.ToIntervalInHours(channelSettings.CountingPeriodType),
            UseChannelResetCounterSettings = channelSettings.UseChannelResetCounterSettings
        };

        return restPeopleCounterSettings;
    }

    /// <summary>
    /// Keeps the alerts only when there is exactly one; a null list, an empty list or several
    /// alerts are replaced by one fresh people-counting alert, so any earlier line and size values
    /// are lost.
    /// </summary>
    private static void RepairAlertSettings(Gardalor.Analysis.TrackerNS.ChannelSettings peopleCounterSettingsOrDefault)
    {
        if (peopleCounterSettingsOrDefault.Alerts != null && peopleCounterSettingsOrDefault.Alerts.Count == 1) return;

        // Неизвестное состояние, регенерируем
        peopleCounterSettingsOrDefault.Alerts = new List<AlertSettings> { new AlertSettings((AlertType.PeopleCounting)) };
    }
}
