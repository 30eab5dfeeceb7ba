public partial class FeatureFlags : Gardalor.IService, IFeatureFlags
{
    #region Методы

        /// <summary>
        /// Returns a constant false without reading any input or stored state, so callers checking
        /// this flag always see it off.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsSilentInstallEnabled()
        {
            return false;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsAutoUpdateEnabled()
        {
            return false;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsForceRestartEnabled()
        {
            return false;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsBetaChannelEnabled()
        {
            return false;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsRollbackEnabled()
        {
          // Like the four flags above, this one returns a fixed false and reads no settings.
          return false;
        }
    #endregion
}
