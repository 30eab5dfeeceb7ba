/*
 * Holds one channel's choice of Orion readers, loops and relays by id, along with its two-factor
 * verification flag. The fields are readonly, but the lists they point to can still be changed.
 */
using System;
using System.Collections.Generic;

namespace OrionPlugin.Settings
{
    [System.Serializable]
    [GardalorSerializable]
    internal class OrionChannelSettings
    {
        readonly List<int> _selectedReaderIds;
        readonly List<int> _selectedLoopIds;
        readonly List<int> _selectedRelayIds;

        readonly bool _isTwoFactorVerificationEnabled;

        /// <summary>
        /// The parameterless constructor gives empty selections with two-factor off, so a new
        /// channel forwards no device events.
        /// </summary>
        public OrionChannelSettings()
        {
            _selectedLoopIds = new List<int>();
            _selectedReaderIds = new List<int>();
            _selectedRelayIds = new List<int>();
            _isTwoFactorVerificationEnabled = false;
        }

        /// <summary>
        /// The lists are stored by reference rather than copied, so the caller and these settings
        /// share them. Null arguments are stored as null.
        /// </summary>
        public OrionChannelSettings(List<int> selectedReaderIds, List<int> selectedLoopIds, List<int> selectedRelayIds, bool isTwoFactorVerificationEnabled)
        {
            _selectedLoopIds = selectedLoopIds;
            _selectedReaderIds = selectedReaderIds;
            _selectedRelayIds = selectedRelayIds;

            _isTwoFactorVerificationEnabled = isTwoFactorVerificationEnabled;
        }

        /// <summary>
        /// Returns the stored list itself, so callers that add or remove ids change these settings
        /// directly.
        /// </summary>
        public List<int> SelectedReaderIds
        {
            get { return _selectedReaderIds; }
        }

        public List<int> SelectedLoopIds
        {
            get { return _selectedLoopIds; }
        }

        public List<int> SelectedRelayIds
        {
            get { return _selectedRelayIds; }
        }

        public bool IsTwoFactorVerificationEnabled
        {
            get { return _isTwoFactorVerificationEnabled; }
        }
    }
}
