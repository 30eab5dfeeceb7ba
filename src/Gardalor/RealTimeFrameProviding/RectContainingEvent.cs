using System;
using System.Windows;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>An event about a part of the frame: its rectangle, in fractions of the frame's width and height.</summary>
    [Serializable]
    [GardalorSerializable]
    public class RectContainingEvent : RawEvent
    {
        public Rect Rect { get; set; }
    }

    /// <summary>
    /// The field holds the id of a zone of the analyst of the given GUID (the zones its client's GetZones names), so the
    /// field is shown by the zone's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EventGuidDescriptionForVideoAnalystZonesAttribute : Attribute
    {
        public EventGuidDescriptionForVideoAnalystZonesAttribute(string analystId)
        {
            AnalystId = new Guid(analystId);
        }

        public Guid AnalystId { get; }
    }
}
