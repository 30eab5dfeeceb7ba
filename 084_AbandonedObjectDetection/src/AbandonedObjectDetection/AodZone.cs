/*
 * Pairs a zone's base description with its analyst settings. The constructors either create a zone
 * with the default name or wrap the objects passed in.
 */
using GUISDK;
using Localization;
using Strings = Localization.Strings;
using System;

namespace AbandonedObjectDetection
{
    [Serializable]
    public class AodZone
    {
        public ZoneAnalystSettings ZoneSettings;
        public ZoneBase Base;

        public AodZone()
        {
            // Every zone built this way gets the same name, the localized default followed by "
            // 1", so several such zones can't be told apart by name.
            Base = new ZoneBase { Name = Strings.Plugins.AbandonedObjectDetector.ZoneDefaultName + " 1" };
            SetStandartParameters();
        }

        public AodZone(ZoneAnalystSettings zoneAnalystSettings)
        {
            Base = new ZoneBase { Name = Strings.Plugins.AbandonedObjectDetector.ZoneDefaultName + " 1" };
            // The settings are kept by reference, not copied, and are not checked for null.
            ZoneSettings = zoneAnalystSettings;
        }

        public AodZone(ZoneBase zoneBase, ZoneAnalystSettings zoneAnalystSettings)
        {
            ZoneSettings = zoneAnalystSettings;
            Base = zoneBase;
        }

        private void SetStandartParameters()
        {
            ZoneSettings = ZoneAnalystSettings.DefaultSettings();
        }
    }
}
