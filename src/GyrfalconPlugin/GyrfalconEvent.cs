/*
 * Defines a serializable server event for one plate recognition, combining a PictureRecord with
 * the matching Car details so it can be saved and used in scenarios. The constructor copies the
 * recognition time, info text and plate from the record, and the brand, color, owner names and
 * extra info from the car, into readonly fields. Each field carries a localization key and a save
 * index from 0 to 8. GetDescription joins localized labels with these stored values into a single
 * text line.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Strings = Localization.Strings;

namespace GyrfalconPlugin
{
    /// <summary>
    /// Saved fields are ordered by the index in EventFieldSaveableOrScenariesUsable; keep indices
    /// unique and contiguous when adding fields.
    /// </summary>
    [EventLocalizedName("Plugins.Integration.Gyrfalcon.Event.EventName")]
    [Guid("11BB55F2-954A-43EB-81EE-AFFB8CDFC20F")]
    [EventTreePath(new[] { "EventTree.Server", "EventTree.ServerEvents" })]
    [EventSaveable(EventSaveMode.ViaEventSaver, "gyrfalconevent", EventGenerationFrequency.Changing)]
    [Serializable]
    class GyrfalconEvent : RawEvent
    {
        // The timestamp is the only non-string field and holds the value as converted at
        // construction; GetDescription applies ToLocalTime only when rendering.
        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.DateTimeName")]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        private readonly DateTime EventDateTime;

        // Holds the PictureRecord's AdInfo text, not a value from the Car.
        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.InfoName")]
        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        private readonly string Info;

        // Its attributes are listed in the opposite order from the other fields, which has no
        // effect; index 2 is what places it.
        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.PlateName")]
        private readonly string Plate;

        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.CarBrandName")]
        [EventFieldSaveableOrScenariesUsable(3, false, true)]
        private readonly string CarBrand;

        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.CarColorName")]
        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        private readonly string CarColor;

        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.OwnerLastName")]
        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        private readonly string OwnerLastName;

        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.OwnerFirstName")]
        [EventFieldSaveableOrScenariesUsable(6, false, true)]
        private readonly string OwnerFirstName;

        // Named OwnerPatronymic while its key ends in Name, unlike the last and first name fields
        // whose keys match their field names.
        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.OwnerPatronymicName")]
        [EventFieldSaveableOrScenariesUsable(7, false, true)]
        private readonly string OwnerPatronymic;

        [EventFieldLocalizedName("Plugins.Integration.Gyrfalcon.Event.AdditionalInfoName")]
        [EventFieldSaveableOrScenariesUsable(8, false, true)]
        private readonly string AdditionalInfo;


        // Copies every value at construction so the event stays fixed even if the Car or
        // PictureRecord changes later.
        public GyrfalconEvent(Car carInfo, PictureRecord plateModel)
        {
            // plateModel.Time is seconds since 1970-01-01, e.g. 86400 becomes 1970-01-02.
            EventDateTime = TimeConverter.ToDateTime(plateModel.Time);
            // The first three values come from the recognition record and the rest from the car.
            Info = plateModel.AdInfo;
            Plate = plateModel.NumText;
            // A null carInfo throws NullReferenceException here, so no event is built. Null
            // strings inside it are stored unchanged and interpolate as empty text in the
            // description.
            CarBrand = carInfo.CarBrand;
            CarColor = carInfo.CarColor;
            OwnerLastName = carInfo.OwnerLastName;
            OwnerFirstName = carInfo.OwnerFirstName;
            OwnerPatronymic = carInfo.OwnerPatronymic;
            AdditionalInfo = carInfo.AdditionalInfo;

        }
        // Builds one "label : value" line from localized labels; the info label key differs from
        // the InfoName key used on the field attribute.
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            // The labels are fetched from the Strings tree on each call, while the values come
            // from fields fixed in the constructor.
            var dateTime = Strings.Plugins.Integration.Gyrfalcon.Event.DateTimeName;
            var info = Strings.Plugins.Integration.Gyrfalcon.Event.AdInfoName;
            var plate = Strings.Plugins.Integration.Gyrfalcon.Event.PlateName;
            var carBrand = Strings.Plugins.Integration.Gyrfalcon.Event.CarBrandName;
            var carColor = Strings.Plugins.Integration.Gyrfalcon.Event.CarColorName;
            var ownerLastName = Strings.Plugins.Integration.Gyrfalcon.Event.OwnerLastName;
            var ownerFirstName = Strings.Plugins.Integration.Gyrfalcon.Event.OwnerFirstName;
            var ownerPatronymicName = Strings.Plugins.Integration.Gyrfalcon.Event.OwnerPatronymicName;
            var additionalInfoName = Strings.Plugins.Integration.Gyrfalcon.Event.AdditionalInfoName;
            // ToLocalTime treats the Unspecified-kind value from TimeConverter as UTC, so 0
            // seconds shows as midnight UTC in server local time.
            var rt = $"{dateTime} : {EventDateTime.ToLocalTime()}, " +
                     $"{info} : {Info}, " +
                     $"{plate} : {Plate}, {carBrand} : {CarBrand}, {carColor} : {CarColor}, " +
                     $"{ownerLastName} : {OwnerLastName}, " +
                     $"{ownerFirstName} : {OwnerFirstName}, " +
                     $"{ownerPatronymicName} : {OwnerPatronymic} " +
                     $"{additionalInfoName} : {AdditionalInfo} ";
            // Values are formatted by string interpolation under the current culture, so the date
            // uses DateTime's default text form.
            var result = new EventTextDescription(rt);
            return result;
        }
    }

}
