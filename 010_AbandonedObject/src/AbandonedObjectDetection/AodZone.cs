/*
 * Pairs a zone's name and geometry (ZoneBase) with its analysis settings. The first two
 * constructors name the zone ZoneDefaultName followed by " 1". Only the parameterless constructor
 * also fills in ZoneAnalystSettings.DefaultSettings(). The third constructor stores both arguments
 * as given, nulls included.
 */
namespace AbandonedObjectDetection
{
    using System;

    using GUISDK;
    using Localization.Strings.Plugins;

    [Serializable]
    [GardalorSerializable]
    internal class AodZone
    {
        public GUISDK.ZoneBase Base;

        public ZoneAnalystSettings ZoneSettings;

        internal AodZone()
        {
            this.Base = new ZoneBase { Name = AbandonedObjectDetector.ZoneDefaultName + " 1" };
            this.SetStandartParameters();
        }

        internal AodZone(ZoneAnalystSettings zoneAnalystSettings)
        {
            this.Base = new ZoneBase { Name = AbandonedObjectDetector.ZoneDefaultName + " 1" };
            this.ZoneSettings = zoneAnalystSettings;
        }

        internal AodZone(ZoneBase zoneBase, ZoneAnalystSettings zoneAnalystSettings)
        {
            this.ZoneSettings = zoneAnalystSettings;
            this.Base = zoneBase;
        }

        private void SetStandartParameters()
        {
            this.ZoneSettings = ZoneAnalystSettings.DefaultSettings();
        }
    }
}
