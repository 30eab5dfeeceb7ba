/*
 * Per-channel settings for face recognition: flags for one-factor and two-factor verification and
 * the ids of the access points the channel applies to. It is a plain holder with no logic; the
 * view model reads it on construction and builds a new instance from the UI.
 */
using GUISDK;
using static Localization.Strings.Plugins.Integration.Parsec.Onvif;
using ParsecPlugin.Onvif.AccessControlService;
using ParsecPlugin.Onvif.FaceRecognitionChannelSettings;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ParsecPlugin.Onvif.FaceRecognitionChannelSettings
{
    [Serializable]
    [GardalorSerializable]
    internal class OnvifChannelSettings
    {
        private bool _isOneFactorVerificationEnabled;
        /// <summary>
        /// Starts as an empty list, so a new instance reports no access points rather than null.
        /// </summary>
        private List<string> _accessPointsIds = new List<string>();
        private bool _isTwoFactorVerificationEnabled;

        public bool IsOneFactorVerificationEnabled
        {
            get => _isOneFactorVerificationEnabled;
            set => _isOneFactorVerificationEnabled = value;
        }

        public bool IsTwoFactorVerificationEnabled
        {
            get => _isTwoFactorVerificationEnabled;
            set => _isTwoFactorVerificationEnabled = value;
        }

        public List<string> AccessPointsIds
        {
            get => _accessPointsIds;
            set => _accessPointsIds = value;
        }
    }
}
