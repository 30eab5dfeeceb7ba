/*
 * Turns raw channel events into verification factors and raises FactorMatched when a
 * face-recognition factor and an Orion access factor for the same person meet in the
 * PendingFactorTracker. A face event becomes a FaceVerificationFactor. Otherwise an Orion event
 * becomes a PersonRawEvent, which is used only when access is allowed. Events of other types, or
 * with no usable person data, are ignored, and any exception during processing is logged rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Events;
using MacroscopSDK;
using OrionPlugin;
using OrionPlugin.Settings;

internal class TwoFactorVerificationEventsMatcher
{
    /// <summary>
    /// One tracker per matcher keeps pending factors between calls.
    /// </summary>
    private readonly PendingFactorTracker _buffer;

    public TwoFactorVerificationEventsMatcher()
    {
        _buffer = new PendingFactorTracker();
    }
    
    public event Action<PersonRawEvent> FactorMatched;


    public void ProcessChannelEvent(RawEvent rawEvent)
    {
        try
        {
            VerificationFactor factor;
        
            // Face events are tried first. Only when that fails, including for a face event with a
            // bad id or no name, is the Orion path tried, and it then rejects such an event by
            // type.
            if (!TryExtractFactorFromFaceDetectedEvent(rawEvent, out factor))
            {
                if (!TryExtractFactorFromOrionEvent(rawEvent,out factor, out bool isAccessAllowed))
                    return;
                
                // An Orion event without allowed access is dropped before it can enter the
                // tracker.
                if (!isAccessAllowed)
                    return;
            }

            if (!_buffer.TryMatch(factor, out List<VerificationFactor> matchedFactors))
            {
                return;
            }
           
            // Single throws unless exactly one PersonRawEvent is in the pair, and the catch below
            // logs that case.
            var eventData = matchedFactors.OfType<PersonRawEvent>().Single();
            OrionIntegrationPlugin.Logger.LogInfo($"TwoFactorVerificationEventsMatcher matched factors for id={eventData.IdFactor}, name= {eventData.NameFactor}");
            FactorMatched?.Invoke(eventData);
        }
        catch (Exception e)
        {
            OrionIntegrationPlugin.Logger.LogException(e, "Error processing event for two-factor verification");
        }
    }

    private static bool TryExtractFactorFromFaceDetectedEvent(RawEvent rawEvent, out VerificationFactor faceRecognitionVerificationFactor)
    {
        faceRecognitionVerificationFactor = null;
        
        if (!(rawEvent is FaceDetectedNotifyEvent faceDetectedEvent))
            return false;

        // The person id stays 0 when the external id is empty, which gives the id key "0".
        var personId = 0;
        var lastName = faceDetectedEvent.LastName;
        var firstName = faceDetectedEvent.FirstName;
        var middleName = faceDetectedEvent.Patronymic;
        if (!string.IsNullOrEmpty(faceDetectedEvent.ExternalId))
        {
            try
            {
                // A non-numeric or out-of-range external id throws and rejects the whole event,
                // even when names are present.
                personId = int.Parse(faceDetectedEvent.ExternalId);
            }
            catch (Exception exception)
            {
                OrionIntegrationPlugin.Logger.LogException(exception, $"Can't convert external id from face reconginition module, value={faceDetectedEvent.ExternalId}");
                return false;
            }
        }

        // When all three name parts are empty the event is rejected, whatever its id.
        if (string.IsNullOrEmpty(lastName) && string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(middleName))
            return false;
        
        // The runtime type's GUID serves as the source, so face and Orion factors differ, while
        // two events of one type count as the same source.
        var sourceType = rawEvent.GetType().GUID;
        var eventTime = rawEvent.EventTime;
        faceRecognitionVerificationFactor = new FaceVerificationFactor(
            sourceType, eventTime, firstName, middleName, lastName, personId);
        OrionIntegrationPlugin.Logger.LogDebug($"Created face recognition factor for id={personId}, " +
                                $"name= {faceRecognitionVerificationFactor.NameFactor} ");
        return true;
    }

    private static bool TryExtractFactorFromOrionEvent(RawEvent rawEvent, 
        out VerificationFactor orionVerificationFactor, out bool isAccessAllowed)
    {
        isAccessAllowed = false;
        orionVerificationFactor = null;
        
        if (!(rawEvent is OrionEvent orionEvent))
            return false;
        
        var personLastName = orionEvent.PersonLastName;
        var personFirstName = orionEvent.PersonFirstName;
        var personMiddleName = orionEvent.PersonMiddleName;
        var personId = orionEvent.PersonId;
        
        // The event is rejected only when every name part is empty and the id is 0, so any one of
        // them is enough to keep it.
        if (string.IsNullOrEmpty(personLastName) && string.IsNullOrEmpty(personFirstName)
            && string.IsNullOrEmpty(personMiddleName) && (personId==0))
        {
            return false;
        }
        
        var sourceType = rawEvent.GetType().GUID;
        var eventTime = rawEvent.EventTime;
        // The factor is built from the original Orion event, and the fields read above are used
        // only for the check and the log.
        orionVerificationFactor = new PersonRawEvent(sourceType, eventTime, orionEvent.OrionOriginalEvent);
        
        OrionIntegrationPlugin.Logger.LogDebug($"TryExtractFactorFromOrionEvent Extracted person data id={personId}, name= {personFirstName} {personMiddleName} {personLastName}, "+
            $"rights={orionEvent.IsNoRights}, orionEvent.IsConfirmationWaiting={orionEvent.IsConfirmationWaiting}");

        // Allowed means rights are present and confirmation is waiting. For example, IsNoRights
        // false with IsConfirmationWaiting false still returns true, but the caller then drops the
        // event.
        isAccessAllowed = !orionEvent.IsNoRights && orionEvent.IsConfirmationWaiting;
        return true;
    }
}
