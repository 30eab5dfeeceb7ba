/*
 * Turns an XML batch of camera event notifications into a list of RawEvent objects, one kind per
 * built-in analyst that the connection parameters switch on. ParseEvents keeps only notifications
 * whose data flag passes NumberParser.Eq against "true", then hands them to one helper per enabled
 * analyst. Tracking works on whole notifications plus the caller's metadata list; tampering, smoke
 * and flame look only at each notification's Topic text. Results come grouped as tracking,
 * tampering, smoke, flame, each group in notification order. The helpers are lazy iterators, so
 * they run only when AddRange walks them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

using Gardalor.RealTimeFrameProviding;

using Basic.Device.Analysts.FlameDetection;
using Basic.Device.Analysts.SmokeAndFogDetection;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.TrackingMetadata;

internal static class RawEventParser
{
    /// <summary>
    /// trackingMetadataEvents is read only when the tracking analyst is enabled, and LINQ's Where
    /// throws ArgumentNullException if it is null then.
    /// </summary>
    public static List<RawEvent> ParseEvents(
        ConnectionParameters conParams,
        XContainer rawEventsData,
        List<CameraBuiltInTrackingMetadataEvent> trackingMetadataEvents)
    {
        var result = new List<RawEvent>();

        // A null document gives an empty list rather than an exception.
        if (rawEventsData == null)
        {
            return result;
        }

        var eventNotifications = rawEventsData.Descendants("NotificationMessage");

        // Only the first Data element and its first direct SimpleItem child are checked. A
        // notification lacking either one, or lacking the Value attribute, is dropped rather than
        // treated as false.
        var isNotificationTrue = eventNotifications.Where(
            xc =>
                {
                    var data = xc.Descendants("Data").FirstOrDefault();
                    if (data == null)
                    {
                        return false;
                    }

                    var val =
                        data.Element("SimpleItem")?
                            .Attribute(
                                                  "Value");

                    if (val == null)
                    {
                        return false;
                    }

                    var isEnabled = NumberParser.Eq(val.Value, "true");
                    return isEnabled;
                }).ToList();

        if (conParams.IsCameraBuiltInAnalystEnabled(AnalystGuids.TrackingMetadataAnalystId))
        {
            var trackingEvents = ParseTrackingEvents(isNotificationTrue, trackingMetadataEvents);
            result.AddRange(trackingEvents);
        }

        // A notification without a Topic yields a null entry here, and that null is passed on to
        // the tampering, smoke and flame helpers.
        var eventTopics = isNotificationTrue.Select(
            x => GetTopic(x)).ToList();

        if (conParams.IsCameraBuiltInAnalystEnabled(AnalystGuids.TamperingAnalystId))
        {
            var tamperingEvents = ParseTamperingEvents(eventTopics);
            result.AddRange(tamperingEvents);
        }

        if (conParams.IsCameraBuiltInAnalystEnabled(AnalystGuids.AnalystId5))
        {
            var smokeEvents = ParseSmokeEvents(eventTopics);
            result.AddRange(smokeEvents);
        }

        if (conParams.IsCameraBuiltInAnalystEnabled(AnalystGuids.AnalystId11))
        {
            var flameEvents = ParseFlameEvents(eventTopics);
            result.AddRange(flameEvents);
        }

        return result;
    }

    /// <summary>
    /// Only the first Topic descendant is used; the result is null when there is none.
    /// </summary>
    public static string GetTopic(XContainer notification)
    {
        var topic = notification.Descendants("Topic").FirstOrDefault();
        return topic?.Value;
    }

    /// <summary>
    /// Returns the text after the last slash, e.g. "a/b/LeavingField" gives "LeavingField" and "a/"
    /// gives "". Split always yields at least one element, so a non-null topic never gives null. A
    /// null topic throws, which is why the tracking pass checks for null first.
    /// </summary>
    public static string GetTopicName(string topic)
    {
        var name = topic.Split('/').LastOrDefault();
        return name;
    }

    private static IEnumerable<RawEvent> ParseFlameEvents(IEnumerable<string> eventTopics)
    {
        foreach (var eventTopic in eventTopics)
        {
            // The whole topic string, not just its last segment, is passed to NumberParser.Eq. A
            // match yields an event that carries no data from the notification.
            var isFlameEvent = NumberParser.Eq(eventTopic, "FlameDetected");
            if (!isFlameEvent)
            {
                continue;
            }

            var rawEvent = new CameraBuiltInFlameDetectionEvent();
            yield return rawEvent;
        }
    }

    private static IEnumerable<RawEvent> ParseSmokeEvents(IEnumerable<string> eventTopics)
    {
        foreach (var eventTopic in eventTopics)
        {
            var isSmokeEvent = NumberParser.Eq(eventTopic, "SmokeDetected");
            if (!isSmokeEvent)
            {
                continue;
            }

            var rawEvent = new CameraBuiltInSmokeAndFogDetectionEvent();
            yield return rawEvent;
        }
    }

    /// <summary>
    /// Each topic that GetTamperingType maps to something other than None yields one event carrying
    /// that type.
    /// </summary>
    private static IEnumerable<RawEvent> ParseTamperingEvents(IEnumerable<string> eventTopics)
    {
        foreach (var eventTopic in eventTopics)
        {
            var tamperingType = GetTamperingType(eventTopic);
            if (tamperingType == TamperingType.None)
            {
                continue;
            }

            var rawEvent = new CameraBuiltInTamperingEvent(tamperingType);
            yield return rawEvent;
        }
    }

    private static IEnumerable<RawEvent> ParseTrackingEvents(
        IEnumerable<XElement> eventNotifications,
        List<CameraBuiltInTrackingMetadataEvent> trackingMetadataEvents)
    {
        foreach (var notification in eventNotifications)
        {
            var topicName = GetTopic(notification);

            if (topicName == null)
            {
                continue;
            }

            // The type is chosen from the full topic, while eventStateName keeps only its last
            // segment for the event.
            var trackingType = GetTrackingType(topicName);
            var eventStateName = GetTopicName(topicName);

            if (trackingType == TrackingEventType.None)
            {
                continue;
            }

            // GetObjectId gives -1 when the Key item is absent. It can also throw during AddRange
            // if the value is not an integer.
            var id = GetObjectId(notification);
            var matchingTrackingMetadataEvent = GetMatchingTrackingMetadataEvent(
                id,
                trackingMetadataEvents);

            // The object type, subtype and area always come from a metadata event, which is either
            // a real match or the fallback built below.
            var rawEvent = new CameraBuiltInTrackingAlarmEvent(
                id,
                trackingType,
                matchingTrackingMetadataEvent.ObjectType,
                matchingTrackingMetadataEvent.ObjectSubType,
                eventStateName,
                matchingTrackingMetadataEvent.AreaNormalizedPoints);

            yield return rawEvent;
        }
    }

    /// <summary>
    /// Checks run in this order and the first match wins; "SignalTooBlurry" maps to
    /// DefocusDetection, and any other topic maps to None.
    /// </summary>
    private static TamperingType GetTamperingType(string eventTopic)
    {
        if (NumberParser.Eq(eventTopic, "GlobalChange"))
        {
            return TamperingType.Tampering;
        }

        if (NumberParser.Eq(eventTopic, "SignalTooBright"))
        {
            return TamperingType.SignalTooBright;
        }

        if (NumberParser.Eq(eventTopic, "SignalTooDark"))
        {
            return TamperingType.SignalTooDark;
        }

        if (NumberParser.Eq(eventTopic, "SignalTooBlurry"))
        {
            return TamperingType.DefocusDetection;
        }

        if (NumberParser.Eq(eventTopic, "SignalLoss"))
        {
            return TamperingType.SignalLoss;
        }

        return TamperingType.None;
    }

    /// <summary>
    /// Twelve topics map to their own tracking type; any other topic, including one NumberParser.Eq
    /// rejects for every name, gives None and is skipped by the caller.
    /// </summary>
    private static TrackingEventType GetTrackingType(string eventTopic)
    {
        if (NumberParser.Eq(eventTopic, "ObjectInField"))
        {
            return TrackingEventType.ObjectInField;
        }

        if (NumberParser.Eq(eventTopic, "CrossingLine"))
        {
            return TrackingEventType.CrossingLine;
        }

        if (NumberParser.Eq(eventTopic, "Loitering"))
        {
            return TrackingEventType.Loitering;
        }

        if (NumberParser.Eq(eventTopic, "ConditionChange"))
        {
            return TrackingEventType.ConditionChange;
        }

        if (NumberParser.Eq(eventTopic, "FollowingRoute"))
        {
            return TrackingEventType.FollowingRoute;
        }

        if (NumberParser.Eq(eventTopic, "EnteringField"))
        {
            return TrackingEventType.EnteringField;
        }

        if (NumberParser.Eq(eventTopic, "LeavingField"))
        {
            return TrackingEventType.LeavingField;
        }

        if (NumberParser.Eq(eventTopic, "SimilaritySearch"))
        {
            return TrackingEventType.SimilaritySearch;
        }

        if (NumberParser.Eq(eventTopic, "Occupancy"))
        {
            return TrackingEventType.Occupancy;
        }

        if (NumberParser.Eq(eventTopic, "IdleObject"))
        {
            return TrackingEventType.IdleObject;
        }

        if (NumberParser.Eq(eventTopic, "RemovedObject"))
        {
            return TrackingEventType.RemovedObject;
        }

        if (NumberParser.Eq(eventTopic, "CrowdDetection"))
        {
            return TrackingEventType.CrowdDetection;
        }

        return TrackingEventType.None;
    }

    private static CameraBuiltInTrackingMetadataEvent GetMatchingTrackingMetadataEvent(
        int id,
        List<CameraBuiltInTrackingMetadataEvent> trackingMetadataEvents)
    {
        // When several metadata events share the id, LastOrDefault picks the one added last.
        var found = trackingMetadataEvents.Where(x => x.ObjectId == id);
        var foundLast = found.LastOrDefault();

        if (foundLast != null)
        {
            return foundLast;
        }

        var dummyEvent = new CameraBuiltInTrackingMetadataEvent(
            id,
            TrackingObjectType.None,
            TrackingObjectSubType.None,
            PointF.Empty,
            new List<PointF>());

        return dummyEvent;
    }

    private static int GetObjectId(XContainer notification)
    {
        // Only the first Key element and its first direct SimpleItem child are read.
        var data = notification.Descendants("Key").FirstOrDefault();
        var val =
            data?.Element("SimpleItem")?
                .Attribute(
                                      "Value");

        if (val == null)
        {
            return -1;
        }

        // int.Parse throws FormatException for non-numeric text and OverflowException for values
        // outside the Int32 range.
        var id = int.Parse(val.Value);
        return id;
    }
}
