/*
 * View model for a channel's face-recognition settings. It copies the two verification flags from
 * the saved settings and, while connected, builds new settings from the UI. Calls must run
 * SetDeviceTree, then Initialize with the access-point list, before GetSettings is asked for while
 * connected, because only SetDeviceTree creates the provider.
 */
using GUISDK;
using GUISDK.Helpers;
using ParsecPlugin.Onvif.AccessControlService;
using IAccessControlServiceProxy = ParsecPlugin.AccessPointList;

namespace ParsecPlugin.Onvif.FaceRecognitionChannelSettings
{
    internal class FaceRecognitionChannelSettingsViewModel : BaseViewModel
    {
        private readonly OnvifChannelSettings _channelSettings;
        /// <summary>
        /// Makes Initialize run once; later calls, even with a different list, leave the tree as it
        /// is.
        /// </summary>
        private bool _isInitialized = false;
        private AvailableAccessPointsProvider _availableAccessPointsProvider;

        public FaceRecognitionChannelSettingsViewModel(OnvifChannelSettings channelSettings)
        {
            _channelSettings = channelSettings;
            IsOneFactorVerificationEnabled = _channelSettings.IsOneFactorVerificationEnabled;
            IsTwoFactorVerificationEnabled = _channelSettings.IsTwoFactorVerificationEnabled;
        }

        public bool IsConnected
        {
            get => NotifyPropertyGet(() => IsConnected);
            set => NotifyPropertySet(() => IsConnected, value);
        }

        public bool IsOneFactorVerificationEnabled
        {
            get => NotifyPropertyGet(() => IsOneFactorVerificationEnabled);
            set => NotifyPropertySet(() => IsOneFactorVerificationEnabled, value);
        }

        public bool IsTwoFactorVerificationEnabled
        {
            get => NotifyPropertyGet(() => IsTwoFactorVerificationEnabled);
            set => NotifyPropertySet(() => IsTwoFactorVerificationEnabled, value);
        }

        public void SetDeviceTree(ExtendedTree deviceTree)
        {
            _availableAccessPointsProvider = new AvailableAccessPointsProvider(deviceTree, _channelSettings);
        }

        public void Initialize(IAccessControlServiceProxy accessControlServiceProxy)
        {
            if (_isInitialized)
            {
                return;
            }
            _availableAccessPointsProvider.Initialize(accessControlServiceProxy);
            _isInitialized = true;
        }

        public OnvifChannelSettings GetSettings()
        {
            // When IsConnected is false, the saved settings object itself is returned, so any flag
            // changes made in the UI are dropped in that case.
            if (!IsConnected)
            {
                return _channelSettings;
            }
            // A new settings object is built instead of changing the saved one, so the caller's
            // original stays as it was.
            var accessPointsIds = _availableAccessPointsProvider.GetCheckedAccessPointIds();
            var channelSettings = new OnvifChannelSettings()
            {
                AccessPointsIds = accessPointsIds,
                IsOneFactorVerificationEnabled = IsOneFactorVerificationEnabled,
                IsTwoFactorVerificationEnabled = IsTwoFactorVerificationEnabled
            };
            return channelSettings;
        }
    }
}
