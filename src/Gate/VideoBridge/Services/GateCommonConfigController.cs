/*
 * Exposes the config held statically in ClientConfigHolder as a read-only ICommonConfigController.
 * The getter and ConfigExists read the holder, writes and resets throw NotSupportedException, and
 * the two On methods raise the server-change events for subscribers.
 */
using System;
using Gardalor.Config;

namespace Gate.VideoBridge.Services
{
    using Common;
    using ConfigData = Gate.VideoBridge.Common.ClientConfigHolder;

    
    class GateCommonConfigController : ICommonConfigController
    {
        #region Properties

        public bool ConfigExists => ConfigData.ClientCmnConfig != null;
        #endregion

        #region Methods

        /// <summary>
        /// Returns null when no config is loaded, which is the case ConfigExists reports as false.
        /// </summary>
        public CommonConfig GetCommonConfig() => ConfigData.ClientCmnConfig;

        public void SetCommonConfig(CommonConfig commonConfig) => throw new NotSupportedException();

        #endregion

        #region Events

        public event Action<CommonConfigChangingEventArgs> CommonConfigChanging;

        public event Action ConfigOnServerChangedCritical;

        public event Action ConfigOnServerChanged;

        public void OnConfigChangedCritical() => ConfigOnServerChangedCritical?.Invoke();

        public void OnConfigChanged() => ConfigOnServerChanged?.Invoke();
        public void ResetChangedConfigState() => throw new NotSupportedException();
        
        /// <summary>
        /// The action runs at once on the caller's thread with no lock taken; only a null action is
        /// rejected.
        /// </summary>
        public void SynchronizedBlock(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            action();
        }
        #endregion        
    }
}
