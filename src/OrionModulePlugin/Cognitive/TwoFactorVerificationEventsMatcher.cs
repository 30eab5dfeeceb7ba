/*
 * Turns raw channel events into verification factors and pairs face recognition factors with Orion
 * factors. A face detected event is tried first and an Orion event second; Orion events pass only
 * when access is allowed. Each factor goes to one shared FaceRecognitionReliablePostProcessor.
 * When that returns a matched pair, VerificationDone is raised with the Orion factor from it. Any
 * exception during this is logged and the event is dropped.
 */
using System;
using System.Linq;
using FaceRecognition.Events;
using MacroscopSDK.Infrastructure.Events.Raw;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Common;
using OrionPlugin;
using OrionPlugin.Settings;
using OrionPlugin.Tools;

namespace OrionModulePlugin.Cognitive
{
    /// <summary>
    /// Привязывает события от модуля распознавания лиц и от Орион ПРО друг к другу
    /// </summary>
    internal class TwoFactorVerificationEventsMatcher
    {
        #region Attributes
        /// <summary>
        /// Raised only after a matched pair, carrying the Orion side of that pair.
        /// </summary>
        public event Action<OrionVerificationFactor> VerificationDone;
        private readonly FaceRecognitionReliablePostProcessor _faceRecognitionPostProcessor = new FaceRecognitionReliablePostProcessor();
        #endregion
        #region Processing

        public void ProcessChannelEvent(RawEvent rawEvent)
        {
            try
            {
                if (!TryExtractFactorFromFaceDetectedEvent(rawEvent, out var orionVerificationFactor))
                {
                    // A face event that fails extraction also reaches this call, which returns
                    // false for it because it is not an OrionEvent. An Orion event with denied
                    // access is dropped before it can be cached.
                    if (!TryExtractFactorFromOrionEvent(rawEvent, out orionVerificationFactor, out var isAccessAllowed) || !isAccessAllowed)
                    {
                        return;
                    }
                }

                if (!_faceRecognitionPostProcessor.TryPostProcess(orionVerificationFactor,out var reliableItems))
                {
                    return;
                }

                // Single expects exactly one Orion factor in the pair. With none or two it throws,
                // and the catch below logs the error instead of raising the event.
                var faceRecognitionVerificationFactor = reliableItems.OfType<OrionVerificationFactor>().Single();
                PluginEnvironment.Logger.LogInfo($"TwoFactorVerificationEventsMatcher matched factors for id={faceRecognitionVerificationFactor.Key}, name= {faceRecognitionVerificationFactor.Key2}");
                VerificationDone?.Invoke(faceRecognitionVerificationFactor);
            }
            catch (Exception e)
            {
                PluginEnvironment.Logger.LogException(e, "Error processing event for two-factor verification");
            }
        }
        
        private static bool TryExtractFactorFromFaceDetectedEvent(RawEvent rawEvent, out VerificationFactor faceRecognitionVerificationFactor)
        {
            faceRecognitionVerificationFactor = null;
            if (rawEvent is FaceDetectedNotifyEvent faceDetectedNotifyEvent == false)
            {
                return false;
            }

            // Stays 0 when ExternalId is empty, so such a face can still match by name through
            // Key2.
            var id = 0;

            var lastName = faceDetectedNotifyEvent.LastName;
            var firstName = faceDetectedNotifyEvent.FirstName;
            var secondName = faceDetectedNotifyEvent.Patronymic;
            if (!string.IsNullOrEmpty(faceDetectedNotifyEvent.ExternalId))
            {
                // верификация произведена автоматически, id будет содержаться только у распознанных сотрудников
                try
                {
                    // int.Parse throws on text such as "12a" or on values beyond int range; the
                    // event is then logged and ignored.
                    id = int.Parse(faceDetectedNotifyEvent.ExternalId);
                }
                catch (Exception e)
                {
                    PluginEnvironment.Logger.LogException(e, $"Can't convert external id from face reconginition module, value={faceDetectedNotifyEvent.ExternalId}");
                    return false;
                }
            }

            // A face event needs at least one name part, since the id alone is not enough here,
            // unlike the Orion check below.
            var isNameDetected = !string.IsNullOrEmpty(lastName) || !string.IsNullOrEmpty(firstName) || !string.IsNullOrEmpty(secondName);
            if (!isNameDetected)
            {
                return false;
            }

            // The GUID of the event's runtime type, so ModuleGuid tells the kind of event apart,
            // not the single event.
            var guid = rawEvent.GetType().GUID;
            var time = rawEvent.EventTime;
            faceRecognitionVerificationFactor = new FaceRecognitionVerificationFactor(guid, time, firstName, secondName, lastName, id);
            PluginEnvironment.Logger.LogDebug($"Created face recognition factor for id={id}, name= {faceRecognitionVerificationFactor.Key2} ");
            return true;
        }

        private static bool TryExtractFactorFromOrionEvent(RawEvent rawEvent,out VerificationFactor orionVerificationFactor, out bool isAccessAllowed)
        {
            isAccessAllowed = false;
            orionVerificationFactor = null;
            if (rawEvent is OrionEvent orionEvent == false)
            {
                return false;
            }

            var lastName = orionEvent.PersonLastName;
            var firstName = orionEvent.PersonFirstName;
            var middleName = orionEvent.PersonMiddleName;
            var id = orionEvent.PersonId;

            // Any name part or a non-zero PersonId is enough for an Orion event to yield a factor.
            var isNameDetected = !string.IsNullOrEmpty(lastName) || !string.IsNullOrEmpty(firstName) || !string.IsNullOrEmpty(middleName) || id!=0;
            if (!isNameDetected)
            {
                return false;
            }
            var guid = rawEvent.GetType().GUID;
            var time = rawEvent.EventTime;
            orionVerificationFactor = new OrionVerificationFactor(guid, time, orionEvent.OrionOriginalEvent);
            PluginEnvironment.Logger.LogDebug($"TryExtractFactorFromOrionEvent Extracted person data id={id}, name= {firstName} {middleName} {lastName}, {$"rights={orionEvent.IsNoRights}, orionEvent.IsConfirmationWaiting={orionEvent.IsConfirmationWaiting}"}");

            // Access counts as allowed only when the person has rights and Orion is waiting for a
            // confirmation.
            isAccessAllowed = !orionEvent.IsNoRights && orionEvent.IsConfirmationWaiting;
            return true;
        }

        #endregion
    }
}
