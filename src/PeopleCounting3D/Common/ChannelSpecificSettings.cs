/*
 * Immutable per-channel counting settings: a minimum human height, two line endpoints and an
 * optional zone. Instances are built directly, copied from another instance, or taken from
 * GetDefaultSettings, which gives a 1300 minimum height, a line from (0, 0.5) to (1, 0.5) and no
 * zone.
 */
namespace PeopleCounting3D.Common
{
    using System;
    using System.Windows;
    using GUISDK;

    [Serializable]
    [GardalorSerializable]
    public class ChannelSpecificSettings
    {
        public ChannelSpecificSettings(short minHumanHeight, Point linePoint1, Point linePoint2, ZoneBase zone)
        {
            MinHumanHeight = minHumanHeight;
            LinePoint1 = linePoint1;
            LinePoint2 = linePoint2;
            Zone = zone;
            // Manual zone setup is inferred from whether a zone was supplied, so a null zone gives
            // false.
            UsingManualZoneSetup = zone != null;
        }

        public ChannelSpecificSettings(ChannelSpecificSettings settings, bool deepCopy = false)
        {
            // A null source leaves every property at its default: zero height, both points at
            // (0,0), a null zone and manual setup false.
            if (settings == null)
            {
                return;
            }

            MinHumanHeight = settings.MinHumanHeight;
            LinePoint1 = settings.LinePoint1;
            LinePoint2 = settings.LinePoint2;
            // A deep copy builds a new ZoneBase from the source zone's Map; otherwise both
            // settings hold the same zone reference.
            Zone = deepCopy && settings.Zone != null ? new ZoneBase(settings.Zone.Map) : settings.Zone;
            UsingManualZoneSetup = settings.UsingManualZoneSetup;
        }

        public short MinHumanHeight { get; }

        public Point LinePoint1 { get; }

        public Point LinePoint2 { get; }

        public ZoneBase Zone { get; }

        public bool UsingManualZoneSetup { get; }

        public static ChannelSpecificSettings GetDefaultSettings()
        {
            const short minHumanHeight = 1300;
            var linePoint1 = new Point(0, 0.5);
            var linePoint2 = new Point(1, 0.5);
            ChannelSpecificSettings chSettings =
                new ChannelSpecificSettings(minHumanHeight, linePoint1, linePoint2, null);
            return chSettings;
        }
    }
}
