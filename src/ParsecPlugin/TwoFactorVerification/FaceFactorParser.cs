/*
 * A single shared parser that accepts only face-detection events in which the face was identified
 * and has a non-empty ExternalId. It produces a FaceFactor keyed by that id and stamped with the
 * event's time.
 */
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Events;

namespace ParsecPlugin.TwoFactorVerification
{
    internal class FaceFactorParser : _e1DjNuhb7EnHIS9aOxbtpCQiPwq
    {
        /// <summary>
        /// The parser holds no state, and the private constructor makes this field the only
        /// instance.
        /// </summary>
        private static readonly _e1DjNuhb7EnHIS9aOxbtpCQiPwq _instance = new FaceFactorParser();

        private FaceFactorParser()
        {
        }

        public static _e1DjNuhb7EnHIS9aOxbtpCQiPwq Instance => _instance;

        public bool _kvDDAzlteeGnPPUJ2GKjLveeoQl(object eventData, out _0a4cYdSlSAJncjee1Z5YYYN3zCo factor)
        {
            factor = null;
            FaceDetectedNotifyEvent faceEvent = eventData as FaceDetectedNotifyEvent;
            if (faceEvent == null)
            {
                return false;
            }

            if (!faceEvent.IsIdentified)
            {
                return false;
            }

            // A null or empty id is rejected because it becomes the key that FactorStorage pairs
            // factors on.
            if (string.IsNullOrEmpty(faceEvent.ExternalId))
            {
                return false;
            }

            System.DateTime eventTime = faceEvent.EventTime;
            factor = new FaceFactor(eventTime, faceEvent.ExternalId);
            return true;
        }
    }
}
