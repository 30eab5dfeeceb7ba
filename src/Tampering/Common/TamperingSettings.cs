/*
 * Holds tampering detector settings: a flags value of enabled detectors, one sensitivity for each
 * of four detectors, and a zone. Instances come from the full constructor, the copy constructor or
 * GetDefaultSettings, and are exposed only through getters. Every field is an OptionalField, so
 * serialized data lacking a field still loads. OnDeserialized then turns a zero detector set into
 * All.
 */
using System;
using System.Runtime.Serialization;
using GUISDK;

namespace Tampering.Common
{
    [Serializable]
    [GardalorSerializable]
    public class TamperingSettings
    {
        /// <summary>
        /// A field missing from the stream keeps its zero default: None here and Minimum for each
        /// sensitivity below.
        /// </summary>
        [OptionalField] private TamperingType _enabledDetectors;
        [OptionalField] private TamperingSensitivity _defocusingSensitivity;
        [OptionalField] private TamperingSensitivity _lighteringSensitivity;
        [OptionalField] private TamperingSensitivity _coveredCameraSensitivity;
        [OptionalField] private TamperingSensitivity _movedCameraSensitivity;
        [OptionalField] private ZoneBase _zone;

        /// <summary>
        /// Arguments are stored without checks, so zone may be null and detectors may be None.
        /// </summary>
        public TamperingSettings(
            TamperingType detectors, 
            TamperingSensitivity defocusingSens, 
            TamperingSensitivity lighteringSens, 
            TamperingSensitivity coveredCameraSens, 
            TamperingSensitivity movedCameraSens,
            ZoneBase zone)
        {
            _enabledDetectors = detectors;
            _defocusingSensitivity = defocusingSens;
            _lighteringSensitivity = lighteringSens;
            _coveredCameraSensitivity = coveredCameraSens;
            _movedCameraSensitivity = movedCameraSens;
            _zone = zone;
        }

        /// <summary>
        /// Copies every value from another instance; a null argument throws NullReferenceException.
        /// Zone is assigned as is rather than rebuilt.
        /// </summary>
        public TamperingSettings(TamperingSettings from)
        {
            _enabledDetectors = from.EnabledDetectors;
            _defocusingSensitivity = from.DefocusingSensitivity;
            // Reads the field directly, which yields the same value as LighteringSensitivity.
            _lighteringSensitivity = from._lighteringSensitivity;
            _coveredCameraSensitivity = from.CoveredCameraSensitivity;
            _movedCameraSensitivity = from.MovedCameraSensitivity;
            _zone = from.Zone;
        }

        public TamperingType EnabledDetectors
        {
            get { return _enabledDetectors; }
        }

        public TamperingSensitivity DefocusingSensitivity
        {
            get { return _defocusingSensitivity; }
        }

        public TamperingSensitivity LighteringSensitivity
        {
            get { return _lighteringSensitivity; }
        }

        public TamperingSensitivity CoveredCameraSensitivity
        {
            get { return _coveredCameraSensitivity; }
        }

        public TamperingSensitivity MovedCameraSensitivity
        {
            get { return _movedCameraSensitivity; }
        }
        
        public ZoneBase Zone
        {
            get { return _zone; }
        }

        /// <summary>
        /// Each call builds a new ZoneBase and returns All detectors with every sensitivity at
        /// Medium.
        /// </summary>
        public static TamperingSettings GetDefaultSettings()
        {
            ZoneBase defaultZone = new ZoneBase();

            return new TamperingSettings(
                TamperingType.All, 
                TamperingSensitivity.Medium, 
                TamperingSensitivity.Medium, 
                TamperingSensitivity.Medium,
                TamperingSensitivity.Medium,
                defaultZone);
        }

        /// <summary>
        /// Runs after deserialization. For example, data saved without _enabledDetectors loads as 0
        /// (None) and becomes All. A stored None also comes back as All.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (EnabledDetectors == 0)
                _enabledDetectors = TamperingType.All;
        }
    }
}
