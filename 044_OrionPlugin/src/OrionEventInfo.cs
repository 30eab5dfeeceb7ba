/*
 * Flattens a received TEvent into read-only fields for display and handling: person and card
 * details, the event type and description, and each access flag as its own boolean. Context the
 * event does not carry comes from the caller: the explanation text, the alarm flag, the section
 * name and the device item ID. The original event is also kept in OrionEvent.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

using Localization;

using OrionPlugin.Service;
using OrionWsdlService;

internal class OrionEventInfo
{
    public readonly int EventTypeId;
    public readonly string Description;
    public readonly string AccessPointName;
    public readonly string CardNo;
    public readonly string LastName;
    public readonly string FirstName;
    public readonly string MiddleName;
    public readonly string EventExplanation;
    public readonly bool IsAlarmEvent;
    public readonly string SectionName;
    public readonly int PersonId;
    public readonly string TabNum;
    public readonly int PassMode;
    public readonly DateTime BirthDate;
    public readonly int DeviceItemId;
    /// <summary>
    /// Unlike the other fields, this one is not readonly, so it can be reassigned after
    /// construction.
    /// </summary>
    public TEvent OrionEvent;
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
    /// receivedEvent and its AccessFlags are dereferenced without null checks, so neither may be
    /// null.
    /// </summary>
    public OrionEventInfo(TEvent receivedEvent, string eventExplanation, bool isAlarmEvent, string sectionName, int deviceItemId)
    {
        EventTypeId                 = receivedEvent.EventTypeId;
        Description                 = receivedEvent.Description;
        AccessPointName             = receivedEvent.AccessPointName;
        CardNo                      = receivedEvent.CardNo;
        LastName                    = receivedEvent.LastName;
        FirstName                   = receivedEvent.FirstName;
        MiddleName                  = receivedEvent.MiddleName;
        PersonId                    = receivedEvent.PersonId;
        TabNum                      = receivedEvent.TabNum;
        BirthDate                   = receivedEvent.BirthDate;
        PassMode                    = receivedEvent.PassMode;
        // Taken from the caller, not from the event.
        DeviceItemId                = deviceItemId;
        OrionEvent                  = receivedEvent;
        // Each access flag is copied as a boolean at construction, so later changes to
        // receivedEvent.AccessFlags do not show up in these fields.
        IsBlocked                   = receivedEvent.AccessFlags.IsBlocked;
        IsNoRights                  = receivedEvent.AccessFlags.IsNoRights;
        IsBrokenAntipassback        = receivedEvent.AccessFlags.IsBrokenAntipassback;
        IsBrokenTimeWindow          = receivedEvent.AccessFlags.IsBrokenTimeWindow;
        IsExpired                   = receivedEvent.AccessFlags.IsExpired;
        IsAdditionalCodeInputError  = receivedEvent.AccessFlags.IsAdditionalCodeInputError;
        IsDuressCode                = receivedEvent.AccessFlags.IsDuressCode;
        IsConfirmationCodeError     = receivedEvent.AccessFlags.IsConfirmationCodeError;
        IsConfirmationWaiting       = receivedEvent.AccessFlags.IsConfirmationWaiting;
        // The remaining caller-supplied context is stored last.
        EventExplanation            = eventExplanation;
        IsAlarmEvent                = isAlarmEvent;
        SectionName                 = sectionName;
    }
}
