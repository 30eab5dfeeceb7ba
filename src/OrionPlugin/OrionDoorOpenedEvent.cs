/*
 * Represents a door-opened access event for the host's event system. It holds the door name, the
 * person's full name and the pass mode as text, and GetDescription joins them into one localized
 * sentence.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Strings = Localization.Strings;
using OrionPlugin.Service;
using GUISDK.Helpers;

namespace OrionPlugin
{
    [Serializable]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Integration.Orion.Event.OrionDoorOpenedEvent")]
    [EventTreePath(Path = EventTree.Integrations)]
    [EventSaveable(EventSaveMode.Immediately, "oriondooropenedevent", EventGenerationFrequency.Regular)]
    [Guid("44EC5EF4-EBFD-4F18-8DFE-AEE486DFDF53")]
    class OrionDoorOpenedEvent : RawEvent
    {
        /// <summary>
        /// The pass mode enum becomes its localized description here, so the stored field is a
        /// string fixed when the event is built rather than the enum value.
        /// </summary>
        public OrionDoorOpenedEvent(string linkedDoorNameLocal, string personFullNameLocal, OrionEventPassMode passModeLocal)
        {
            this.linkedDoorName = linkedDoorNameLocal;
            this.personFullName = personFullNameLocal;
            this.passMode = passModeLocal.GetLocalizedDescription();
        }

        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            StringBuilder builder = new StringBuilder();

            // For door "Gate 2", person "P" and pass mode "Entry", this gives "<AccessAllowed>:
            // Gate 2 <For> P <On> entry". The mode is lowercased with invariant rules, and the
            // converter argument is not used.
            builder.Append(Strings.Plugins.Integration.Orion.TwoFactorVerification.AccessAllowed + ": " + linkedDoorName + " " + Strings.Plugins.Integration.Orion.TwoFactorVerification.For + " " + personFullName + " " + Strings.Plugins.Integration.Orion.TwoFactorVerification.On + " " + passMode.ToLowerInvariant());

            return new Gardalor.Events.EventTextDescription(builder.ToString());
        }

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.LinkedDoorName")]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        readonly string linkedDoorName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PersonFullName")]
        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        readonly string personFullName;

        [EventFieldLocalizedName("Plugins.Integration.Orion.Event.PassMode")]
        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        readonly string passMode;            
    }
}
