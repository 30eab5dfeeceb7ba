/*
 * Holds the scene type and a collection of zones, each an AodZone that pairs a ZoneBase with its
 * ZoneAnalystSettings, in serializable form. DefaultSettings builds an indoor scene with one
 * default zone, and the copy constructor uses those defaults when it is given null.
 * AbandonedObjectSettings.ConvertFromOldSettings reads the first zone of this type, and the binder
 * in AbandonedObjectPlugin.cs maps stored type names onto it.
 */
namespace AbandonedObjectDetection
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    [Serializable]
    [GardalorSerializable]
    internal class AnalystSettings
    {
        /// <summary>
        /// OptionalField lets serialized data that lacks this field still deserialize, and the
        /// field then keeps Indoor, its default value.
        /// </summary>
        [OptionalField]
        private SceneType _sceneType;

        private ObservableCollection<AodZone> _zonesWithSettings;

        /// <summary>
        /// Private, so code outside this class creates instances through DefaultSettings or the
        /// copy constructor.
        /// </summary>
        private AnalystSettings()
        {
        }

        internal AnalystSettings(AnalystSettings oldSettings)
        {
            if (oldSettings == null)
            {
                oldSettings = DefaultSettings();
            }

            // The new instance takes the same collection reference, so zones added or removed
            // through either instance show in both.
            _zonesWithSettings = oldSettings._zonesWithSettings;
            _sceneType = oldSettings._sceneType;
        }

        internal ObservableCollection<AodZone> ZonesWithSettings
        {
            get
            {
                return _zonesWithSettings;
            }
            set
            {
                _zonesWithSettings = value;
            }
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if (_sceneType == SceneType.Indoor)
            {
                _sceneType = SceneType.Indoor;
            }
        }

        /// <summary>
        /// The AodZone constructor names the single default zone ZoneDefaultName followed by " 1".
        /// </summary>
        internal static AnalystSettings DefaultSettings()
        {
            return new AnalystSettings
                       {
                           _sceneType = SceneType.Indoor, 
                           _zonesWithSettings = new ObservableCollection<AodZone> { new AodZone(ZoneAnalystSettings.DefaultSettings()) }
                       };
        }
    }
}
