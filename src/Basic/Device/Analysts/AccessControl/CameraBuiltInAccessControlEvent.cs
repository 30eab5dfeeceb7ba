/*
 * Access-control event from a camera's built-in analyst. It carries the event kind, the person's
 * details, the card number and the combined-authentication mode and failure reason. The enums are
 * stored as ints so the event can be saved and used through the HTTP API. The text description
 * joins the event-type text with a ". Label: value" part for each person or card field that is not
 * empty. For combined-authentication results, the event-type text depends on the mode and the
 * failure reason.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.AccessControl
{
	[Serializable]
	[EventLocalizedName("Plugins.Cameras.Analysts.Events.AccessControlEvent")]
	[EventIsUsedInHttpApi]
	[EventSaveable(EventSaveMode.ScenariesEnable | EventSaveMode.DataStorage, "CameraAccessControl", EventGenerationFrequency.NotPeriodically)]
	[GardalorSerializable]
	[Guid("377EF127-0444-49A8-967C-8E30F4603D37")]
	[EventTreePath("EventTree.Device", "EventTree.Signals")]
	public class CameraBuiltInAccessControlEvent : CameraBuiltInAnalystEvent
	{
		[EventEnumDescriptionForIntField(typeof(AccessControlEventType))]
		[EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.EventType")]
		[EventFieldIsUsedInHttpApi]
		[EventFieldSaveableOrScenariesUsable(0, false, true)]
		public int EventType;

		/// <summary>
		/// The saveable indexes run from 0 to 6 in declaration order. A new field needs an index
		/// that is not already used.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(1, false, true)]
		[EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PersonId")]
		[EventFieldIsUsedInHttpApi]
		public string PersonId;

		[EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PersonFullName")]
		[EventFieldIsUsedInHttpApi]
		[EventFieldSaveableOrScenariesUsable(2, false, true)]
		public string PersonFullName;

		[EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PersonAccessLevel")]
		[EventFieldIsUsedInHttpApi]
		[EventFieldSaveableOrScenariesUsable(3, false, true)]
		public string PersonAccessLevel;

		[EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.CardNumber")]
		[EventFieldSaveableOrScenariesUsable(4, false, true)]
		[EventFieldIsUsedInHttpApi]
		public string CardNumber;

		/// <summary>
		/// These two fields have no localized name and are not shown as parts of the description.
		/// They only change the event-type text.
		/// </summary>
		[EventFieldIsUsedInHttpApi]
		[EventFieldSaveableOrScenariesUsable(5, false, true)]
		public int CombinedAuthenticationMode;

		[EventFieldSaveableOrScenariesUsable(6, false, true)]
		[EventFieldIsUsedInHttpApi]
		public int CombinedAuthenticationFailureReason;

		public CameraBuiltInAccessControlEvent(AccessControlEventType eventType, string personId, string personFullName, string personAccessLevel, string cardNumber, AccessControlCombinedAuthenticationMode combinedAuthenticationMode, AccessControlCombinedAuthenticationFailureReason combinedAuthenticationFailureReason)
		{
			// The enums are cast to int for storage. GetEventTypeText casts them back to pick the
			// localized text.
			EventType = (int)eventType;
			PersonId = personId;
			PersonFullName = personFullName;
			PersonAccessLevel = personAccessLevel;
			CardNumber = cardNumber;

			CombinedAuthenticationMode = (int)combinedAuthenticationMode;
			CombinedAuthenticationFailureReason = (int)combinedAuthenticationFailureReason;
		}

		protected override string GetLocalizedSpecificDescription()
		{
			// Example: with PersonId "17" and PersonFullName, PersonAccessLevel and CardNumber all
			// empty, the result is the event-type text followed by ". <PersonId label>: 17" and
			// nothing more.
			var eventTypeText = GetEventTypeText();
			var personIdText = GetLocalizedDescriptionPart(PersonId, "Plugins.Cameras.Analysts.Events.PersonId");
			var personFullNameText = GetLocalizedDescriptionPart(PersonFullName, "Plugins.Cameras.Analysts.Events.PersonFullName");
			var personAccessLevelText = GetLocalizedDescriptionPart(PersonAccessLevel, "Plugins.Cameras.Analysts.Events.PersonAccessLevel");
			var cardNumberText = GetLocalizedDescriptionPart(CardNumber, "Plugins.Cameras.Analysts.Events.CardNumber");

			return eventTypeText + personIdText + personFullNameText + personAccessLevelText + cardNumberText;
		}

		private string GetEventTypeText()
		{
			// Only the two combined-authentication kinds have custom text. Every other kind uses
			// its enum description unchanged.
			if (EventType == (int)AccessControlEventType.CombinedAuthenticationPassed)
			{
				return GetPassedCombinedAuthenticationEventTypeText();
			}

			if (EventType == (int)AccessControlEventType.CombinedAuthenticationFailed)
			{
				return GetFailedCombinedAuthenticationEventTypeText();
			}

			return EnumDescriptionProvider.GetLocalizedDescription((AccessControlEventType)EventType);
		}

		private string GetPassedCombinedAuthenticationEventTypeText()
		{
			// CardAndFace has its own localized key. Any other mode falls back to the plain enum
			// description for a passed combined check.
			if (CombinedAuthenticationMode == (int)AccessControlCombinedAuthenticationMode.CardAndFace)
			{
				return LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.AccessControlFaceAndCardAuthPassed");
			}

			return EnumDescriptionProvider.GetLocalizedDescription(AccessControlEventType.CombinedAuthenticationPassed);
		}

		private string GetFailedCombinedAuthenticationEventTypeText()
		{
			string baseAuthenticationFailedText;
			if (CombinedAuthenticationMode == (int)AccessControlCombinedAuthenticationMode.CardAndFace)
			{
				baseAuthenticationFailedText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.AccessControlFaceAndCardAuthFailed");
			}
			else
			{
				baseAuthenticationFailedText = EnumDescriptionProvider.GetLocalizedDescription(AccessControlEventType.CombinedAuthenticationFailed);
			}

			string failureReasonText = string.Empty;
			// A reason of None adds nothing, so the text ends at the base failure message.
			if (CombinedAuthenticationFailureReason != (int)AccessControlCombinedAuthenticationFailureReason.None)
			{
				// Example: mode CardAndFace with a reason other than None gives "<face-and-card
				// failed text>. <reason description>".
				failureReasonText = ". " + EnumDescriptionProvider.GetLocalizedDescription((AccessControlCombinedAuthenticationFailureReason)CombinedAuthenticationFailureReason);
			}

			return baseAuthenticationFailedText + failureReasonText;
		}

		private string GetLocalizedDescriptionPart(string eventFieldValue, string eventFieldLocalizationKey)
		{
			// A null or empty value gives no part at all, so no label is left hanging with nothing
			// after it.
			if (string.IsNullOrEmpty(eventFieldValue))
			{
				return string.Empty;
			}

			return ". " + LocalizationProvider.LocalizeString(eventFieldLocalizationKey) + ": " + eventFieldValue;
		}
	}
}
