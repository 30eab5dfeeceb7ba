/*
 * Serializable per-channel settings: for each domain name, the list of selected device ids, plus
 * the ONVIF face recognition channel settings.
 */
using ParsecPlugin.Onvif.FaceRecognitionChannelSettings;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ParsecPlugin.Settings.ChannelSpecificSettings
{
    [Serializable]
    [GardalorSerializable]
    internal class ParsecChannelSpecificSettings
    {
        private Dictionary<string, List<Guid>> _domainNameDeviceIdsDictionary = new Dictionary<string, List<Guid>>();

        /// <summary>
        /// OptionalField lets data saved without this field still deserialize, leaving the field
        /// null in that case.
        /// </summary>
        [OptionalField]
        private OnvifChannelSettings _faceRecognitionChannelSettings = new OnvifChannelSettings();
        
        public Dictionary<string, List<Guid>> DomainNameDeviceIdsDictionary { get => _domainNameDeviceIdsDictionary; set => _domainNameDeviceIdsDictionary = value; }
        
        public OnvifChannelSettings FaceRecognitionChannelSettings { get => _faceRecognitionChannelSettings; set => _faceRecognitionChannelSettings = value; }

        /// <summary>
        /// Field initializers do not run during this kind of deserialization, so a missing face
        /// recognition field would otherwise stay null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (_faceRecognitionChannelSettings == null)
            {
                _faceRecognitionChannelSettings = new OnvifChannelSettings();
            }
        }
    }
}
