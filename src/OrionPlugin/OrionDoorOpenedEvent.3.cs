/*
 * Represents a server event recording that access through a linked door was allowed for a named
 * person, with the pass mode kept as localized text. The constructor captures three values and
 * GetDescription formats them into a single line.
 */
namespace OrionPlugin
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    using Gardalor.Events;
    using Gardalor.RealTimeFrameProviding;

    using GUISDK.Helpers;

    using Strings = Localization.Strings.Plugins.Integration.Orion;
    using OrionPlugin.Service;

    [Serializable]
    [Guid("44EC5EF4-EBFD-4F18-8DFE-AEE486DFDF53")]
    [EventSaveable(EventSaveMode.StoreAndConsider, "oriondooropenedevent")]
    [EventLocalizedName("Plugins.Integration.Orion.Event.OrionDoorOpenedEvent")]
    [EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
    [GardalorSerializable]
    internal class OrionDoorOpenedEvent : RawEvent
    {
        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.linkedDoorName")]
        [EventFieldSaveableOrScenariesUsable(0)]
        private readonly string linkedDoorName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.personFullName")]
        [EventFieldSaveableOrScenariesUsable(1)]
        private readonly string personFullName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PassMode")]
        [EventFieldSaveableOrScenariesUsable(2)]
        private readonly string passMode;

        public OrionDoorOpenedEvent(string linkedDoorNameLocal, string personFullNameLocal, OrionEventPassMode passModeLocal)
        {
            linkedDoorName = linkedDoorNameLocal;
            personFullName = personFullNameLocal;
            // The enum is turned into its localized description here, so field index 2 holds text
            // rather than the enum value.
            passMode = passModeLocal.GetLocalizedDescription();
        }

        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var description = new StringBuilder();
            // Produces one line of the form "AccessAllowed: Door 1 For name On mode", with the
            // pass mode text lowercased by invariant rules.
            description.Append(
                string.Format("{0}: {1} ", Strings.TwoFactorVerification.AccessAllowed, linkedDoorName) +
                $"{Strings.TwoFactorVerification.For} {personFullName} " +
                $"{Strings.TwoFactorVerification.On} {passMode.ToLowerInvariant()}" 
            );

            return new EventTextDescription(description.ToString());
        }
    }
}
