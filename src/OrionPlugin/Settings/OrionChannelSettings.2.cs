/*
 * Per-channel settings: the Orion reader, loop and relay ids to track and whether two-factor
 * verification is on. The default constructor gives empty lists and the flag off. The other
 * constructor stores the given list references as they are, so later changes by the caller show
 * through the properties. Those lists must be non-null, because OrionProcessingHelper calls
 * Contains on each of them.
 */
using System;
using System.Collections.Generic;

namespace OrionPlugin.Settings
{
    [Serializable, GardalorSerializable]
    internal class OrionChannelSettings
    {
        private readonly List<int> _selectedReaderIds;
        private readonly List<int> _selectedLoopIds;
        private readonly List<int> _selectedRelayIds;
        private readonly bool _isTwoFactorVerificationEnabled;

        public OrionChannelSettings()
        {
            _selectedLoopIds = new List<int>();
            _selectedReaderIds = new List<int>();
            _selectedRelayIds = new List<int>();
            _isTwoFactorVerificationEnabled = false;
        }

        public OrionChannelSettings(List<int> selectedReaderIds, List<int> selectedLoopIds, List<int> selectedRelayIds, bool isTwoFactorVerificationEnabled)
        {
            _selectedLoopIds = selectedLoopIds;
            _selectedReaderIds = selectedReaderIds;
            _selectedRelayIds = selectedRelayIds;
            _isTwoFactorVerificationEnabled = isTwoFactorVerificationEnabled;
        }

        /// <summary>
        /// Returns the stored list itself, so callers can change the settings in place.
        /// </summary>
        public List<int> SelectedReaderIds => _selectedReaderIds;

        public List<int> SelectedLoopIds => _selectedLoopIds;

        public List<int> SelectedRelayIds => _selectedRelayIds;

        public bool IsTwoFactorVerificationEnabled => _isTwoFactorVerificationEnabled;
    }
}
