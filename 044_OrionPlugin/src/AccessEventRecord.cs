/*
 * Stores one access event received from the Orion web service as a flat record. The constructor
 * copies the event's type, description, access point, card, person and pass-mode values and
 * unpacks each AccessFlags member into its own bool. It then adds four caller-supplied values that
 * are not read from the event: the explanation, the alarm status, the section name and the device
 * item id.
 */
using System;

internal class AccessEventRecord
{
	public readonly int EventTypeId;

	public readonly string Description;

	public readonly string AccessPointName;

	public readonly string CardNo;

	public readonly string LastName;

	public readonly string FirstName;

	public readonly string MiddleName;

	public readonly string Explanation;

	public readonly bool IsAlarmEvent;

	public readonly string SectionName;

	public readonly int PersonId;

	public readonly string TabNum;

	public readonly int PassMode;

	public readonly DateTime BirthDate;

	public readonly int DeviceItemId;

	/// <summary>
	/// Unlike every other field, this one is not readonly and can be reassigned after construction.
	/// </summary>
	public OrionWsdlService.TEvent OrionEvent;

	public readonly bool IsBlocked;

	public readonly bool IsNoRights;

	public readonly bool IsBrokenAntipassback;

	public readonly bool IsBrokenTimeWindow;

	public readonly bool IsExpired;

	public readonly bool IsAdditionalCodeInputError;

	public readonly bool IsDuressCode;

	public readonly bool IsConfirmationCodeError;

	public readonly bool IsConfirmationWaiting;

	/// <summary>
	/// deviceItemId comes from the caller, not from receivedEvent, so it can differ from anything
	/// the event itself carries.
	/// </summary>
	public AccessEventRecord(OrionWsdlService.TEvent receivedEvent, string eventExplanation, bool isAlarmEvent, string sectionName, int deviceItemId)
	{
		this.EventTypeId = receivedEvent.EventTypeId;
		this.Description = receivedEvent.Description;
		this.AccessPointName = receivedEvent.AccessPointName;
		this.CardNo = receivedEvent.CardNo;
		this.LastName = receivedEvent.LastName;
		this.FirstName = receivedEvent.FirstName;
		this.MiddleName = receivedEvent.MiddleName;
		this.PersonId = receivedEvent.PersonId;
		this.TabNum = receivedEvent.TabNum;
		this.BirthDate = receivedEvent.BirthDate;
		this.PassMode = receivedEvent.PassMode;
		this.DeviceItemId = deviceItemId;
		this.OrionEvent = receivedEvent;
		// Each access flag is copied into its own field, so consumers can test a single condition
		// without going through AccessFlags.
		this.IsBlocked = receivedEvent.AccessFlags.IsBlocked;
		this.IsNoRights = receivedEvent.AccessFlags.IsNoRights;
		this.IsBrokenAntipassback = receivedEvent.AccessFlags.IsBrokenAntipassback;
		this.IsBrokenTimeWindow = receivedEvent.AccessFlags.IsBrokenTimeWindow;
		this.IsExpired = receivedEvent.AccessFlags.IsExpired;
		this.IsAdditionalCodeInputError = receivedEvent.AccessFlags.IsAdditionalCodeInputError;
		this.IsDuressCode = receivedEvent.AccessFlags.IsDuressCode;
		this.IsConfirmationCodeError = receivedEvent.AccessFlags.IsConfirmationCodeError;
		this.IsConfirmationWaiting = receivedEvent.AccessFlags.IsConfirmationWaiting;
		this.Explanation = eventExplanation;
		this.IsAlarmEvent = isAlarmEvent;
		this.SectionName = sectionName;
	}
}
