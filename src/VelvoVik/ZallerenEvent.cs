/*
 * Event raised for each allowed live event. The constructor copies the live event model's fields
 * into readonly fields and fixes ServerEventType to 1. The attributes tell the host framework how
 * to save the event, where to place it in the event tree and which fields carry localized names
 * and enum descriptions. GetDescription builds the multiline text shown for the event. It starts
 * with a localized header line, then gives the event type and subtype through their enum
 * descriptions. User name, area name and details follow, each only when it is non-empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Helpers;
using Microsoft.AspNet.SignalR.Client;
using VelvoVik.EventReceiving;
using VelvoVik.EventReceiving.LiveEvent;
using RealTimeFrameProviding = Gardalor.RealTimeFrameProviding;


namespace VelvoVik
{
    /// <summary>
    /// Saved in structured mode under the given storage name and marked as a high-frequency event.
    /// </summary>
    [RealTimeFrameProviding.EventSaveable(
        RealTimeFrameProviding.EventSaveMode.Structured,
        "paxtonevents",
        RealTimeFrameProviding.EventGenerationFrequency.High)]

    [RealTimeFrameProviding.EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
    [RealTimeFrameProviding.EventLocalizedName("Plugins.Integration.Zalleren.Events.EventName")]
    [Serializable]
    [GardalorSerializable]
    [Guid("86181414-0870-4049-ADEB-85C2AFB34DD6")]
    class ZallerenEvent : RealTimeFrameProviding.RawEvent
    {
        /// <summary>
        /// Carries an enum description but, unlike EventType, EventSubType, UserId, UserName,
        /// DeviceId and AreaName, no localized name and no saveable/usable attribute.
        /// </summary>
        [RealTimeFrameProviding.EventEnumDescriptionForIntField(typeof(ServerEventType))]
        private readonly int ServerEventType;

        [RealTimeFrameProviding.EventFieldLocalizedName("Plugins.Integration.Zalleren.Events.EventType")]
        [RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(0, false, true)]
        [RealTimeFrameProviding.EventEnumDescriptionForIntField(typeof (ZallerenEventType))]
        private readonly int EventType;

        [RealTimeFrameProviding.EventEnumDescriptionForIntField(typeof(ZallerenEventSubType))]
        [RealTimeFrameProviding.EventFieldLocalizedName("Plugins.Integration.Zalleren.Events.EventSubType")]
        [RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(1, false, true)]
        private readonly int EventSubType;

        /// <summary>
        /// TokenType, TokenNumber and Details have no framework attributes; TokenType and
        /// TokenNumber are stored but do not appear in the description, while Details does.
        /// </summary>
        private readonly string TokenType;

        private readonly int TokenNumber;

        [RealTimeFrameProviding.EventFieldLocalizedName("Plugins.Integration.Zalleren.Events.UserId")]
        [RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(2, false, true)]
        private readonly int UserId;

        [RealTimeFrameProviding.EventFieldLocalizedName("Plugins.Integration.Zalleren.Events.UserName")]
        [RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(3, false, true)]
        private readonly string UserName;

        [RealTimeFrameProviding.EventFieldLocalizedName("Plugins.Integration.Zalleren.Events.DeviceId")]
        [RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(4, false, true)]
        private readonly int DeviceId;

        [RealTimeFrameProviding.EventFieldLocalizedName("Plugins.Integration.Zalleren.Events.AreaName")]
        [RealTimeFrameProviding.EventFieldSaveableOrScenariesUsable(5, false, true)]
        private readonly string AreaName;

        private readonly string Details;

        public ZallerenEvent(LiveEventModel zallerenLiveEventModel)
        {
            // The same constant for every instance, whatever the incoming model contains.
            ServerEventType = 1;

            EventType = zallerenLiveEventModel.EventType;
            EventSubType = zallerenLiveEventModel.EventSubType;
            TokenType = zallerenLiveEventModel.TokenType;
            TokenNumber = zallerenLiveEventModel.TokenNumber;
            UserId = zallerenLiveEventModel.UserId;
            UserName = zallerenLiveEventModel.UserName;
            DeviceId = zallerenLiveEventModel.DeviceId;
            AreaName = zallerenLiveEventModel.AreaName;
            Details = zallerenLiveEventModel.Details;
        }

        /// <summary>
        /// The returned text is the header line followed by the lines from
        /// ComposeLiveEventDescription; every line starts with a space and ends with a newline from
        /// AppendLine.
        /// </summary>
        public override EventTextDescription GetDescription(RealTimeFrameProviding.IToStringConverter converter)
        {
            var descriptionBuilder = new StringBuilder();

            descriptionBuilder.AppendLine($" {Localization.Strings.Plugins.Integration.Zalleren.Events.EventName}. ");
            ComposeLiveEventDescription(descriptionBuilder);

            var description = new EventTextDescription(descriptionBuilder.ToString());
            return description;
        }


        private void ComposeLiveEventDescription(StringBuilder descriptionBuilder)
        {
            // Casting an int to an enum never throws in C#, so a value with no declared member is
            // still passed to GetLocalizedDescription.
            ZallerenEventType zallerenEventType = (ZallerenEventType)EventType;

            descriptionBuilder.AppendLine(
                $" {Localization.Strings.Plugins.Integration.Zalleren.Events.EventType}: {zallerenEventType.GetLocalizedDescription()}");

            ZallerenEventSubType zallerenEventSubType = (ZallerenEventSubType)EventSubType;

            descriptionBuilder.AppendLine(
                $" {Localization.Strings.Plugins.Integration.Zalleren.Events.EventSubType}: {zallerenEventSubType.GetLocalizedDescription()}");


            // Optional fields are skipped when null or empty; for example, an event with no user
            // name, area or details gives three lines: header, type and subtype.
            if (!string.IsNullOrEmpty(UserName))
                descriptionBuilder.AppendLine(
                    $" {Localization.Strings.Plugins.Integration.Zalleren.Events.UserName}: {UserName}");

            if (!string.IsNullOrEmpty(AreaName))
                descriptionBuilder.AppendLine(
                    $" {Localization.Strings.Plugins.Integration.Zalleren.Events.AreaName}: {AreaName}");

            if (!string.IsNullOrEmpty(Details))
                descriptionBuilder.AppendLine($" {Localization.Strings.Plugins.Integration.Zalleren.Events.Details}: {Details}");
        }
    }
}
