/*
 * Defines the event raised when a recognized plate matches a catalog car. The constructor copies
 * the timestamp and plate from the PlateRecord, and the brand, color, owner names and extra info
 * from the Car, into readonly fields. Later catalog changes therefore never alter an event that
 * already exists. Company, job and phone are not carried. The localization keys in the field
 * attributes match the Strings labels that GetDescription uses to build a single line of
 * label:value pairs.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Strings = Localization.Strings;

namespace RayPlugin
{
    [Serializable]
    [Guid("208DDCF3-F147-4F8A-A813-5A153913C448")]
    [EventLocalizedName("Plugins.Integration.Ray.Event.EventName")]
    [EventSaveable(EventSaveMode.DebugBuildOnly, "rayevent", EventGenerationFrequency.GenerateOnChange)]
    [EventTreePath(@"EventTree.Server", @"EventTree.ServerEvents")]
    internal class RayEvent : RawEvent
    {
        /// <summary>
        /// The first argument runs from 0 to 7 in declaration order, one index per field. A new
        /// field needs its own unused index.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.Ray.Event.DateTimeName")]
        private readonly DateTime EventDateTime;

        [EventFieldLocalizedName("Plugins.Integration.Ray.Event.PlateName")]
        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        private readonly string Plate;

        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.Ray.Event.CarBrandName")]
        private readonly string CarBrand;

        [EventFieldSaveableOrScenariesUsable(3, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.Ray.Event.CarColorName")]
        private readonly string CarColor;

        [EventFieldLocalizedName("Plugins.Integration.Ray.Event.OwnerLastName")]
        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        private readonly string OwnerLastName;

        [EventFieldLocalizedName("Plugins.Integration.Ray.Event.OwnerFirstName")]
        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        private readonly string OwnerFirstName;

        [EventFieldLocalizedName("Plugins.Integration.Ray.Event.OwnerPatronymicName")]
        [EventFieldSaveableOrScenariesUsable(6, false, true)]
        private readonly string OwnerPatronymic;

        [EventFieldLocalizedName("Plugins.Integration.Ray.Event.AdditionalInfoName")]
        [EventFieldSaveableOrScenariesUsable(7, false, true)]
        private readonly string AdditionalInfo;

        public RayEvent(Car carInfo, PlateRecord plateModel)
        {
            // The timestamp is stored as given. GetDescription converts it with ToLocalTime, which
            // shifts a Utc or Unspecified value by the local offset and leaves a Local value as it
            // is.
            EventDateTime = plateModel.Timestamp;
            Plate = plateModel.Plate;
            CarBrand = carInfo.CarBrand;
            CarColor = carInfo.CarColor;
            OwnerLastName = carInfo.OwnerLastName;
            OwnerFirstName = carInfo.OwnerFirstName;
            OwnerPatronymic = carInfo.OwnerPatronymic;
            AdditionalInfo = carInfo.AdditionalInfo;
        }

        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            string dateTimeName = Strings.Plugins.Integration.Ray.Event.DateTimeName;
            string plateName = Strings.Plugins.Integration.Ray.Event.PlateName;
            string carBrandName = Strings.Plugins.Integration.Ray.Event.CarBrandName;
            string carColorName = Strings.Plugins.Integration.Ray.Event.CarColorName;
            string ownerLastName = Strings.Plugins.Integration.Ray.Event.OwnerLastName;
            string ownerFirstname = Strings.Plugins.Integration.Ray.Event.OwnerFirstName;
            string ownerPatronymicName = Strings.Plugins.Integration.Ray.Event.OwnerPatronymicName;
            string additionalInfoName = Strings.Plugins.Integration.Ray.Event.AdditionalInfoName;
            // Three Format calls are joined, and each one except the last ends with ", ". The
            // result reads like "Label:value, Label:value, …, Label:value" with no trailing
            // separator, and a null field formats as empty text after its colon.
            string eventText = string.Format("{0}:{1}, {2}:{3}, {4}:{5}, ",
                                    new object[] {dateTimeName, EventDateTime.ToLocalTime(),
                                                  plateName, Plate,
                                                  carBrandName, CarBrand}) +
                               string.Format("{0}:{1}, {2}:{3}, {4}:{5}, ",
                                    new object[] {carColorName, CarColor,
                                                  ownerLastName, OwnerLastName,
                                                  ownerFirstname, OwnerFirstName}) +
                               string.Format("{0}:{1}, {2}:{3}",
                                    new object[] {ownerPatronymicName, OwnerPatronymic,
                                                  additionalInfoName, AdditionalInfo});

            return new EventTextDescription(eventText);
        }
    }
}
