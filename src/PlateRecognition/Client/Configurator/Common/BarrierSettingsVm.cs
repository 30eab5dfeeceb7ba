/*
 * Holds a channel's barrier options as observable properties, copied from ChannelSettings in the
 * constructor and written back by UpdateSettings. Setting the main control switch, the automatic
 * switch or the close delay re-runs ValidateAutomaticCloseTimeDelay, which marks the delay valid
 * or invalid.
 */
using System.Linq.Expressions;
using AutoVPRSPlugin;
using GUISDK.Helpers;


namespace PlateRecognition.Client.Configurator.Common
{
    internal class BarrierSettingsVm :BaseViewModel
    {
        public BarrierSettingsVm(ChannelSettings settings)
        {
            PluginBarrierControlEnabled = settings.PluginBarrierControlEnabled;
            PluginBarrierManualControlEnabled = settings.PluginBarrierManualControlEnabled;
            PluginBarrierAutomaticControlEnabled = settings.PluginBarrierAutomaticControlEnabled;
            BarrierSupportsAutoClose = settings.IsBarrierSupportAutoClose;
            // Assigned last, so its setter validates once all three inputs of the delay rule are
            // loaded.
            PluginBarrierAutomaticCloseTimeDelay = settings.PluginBarrierAutomaticCloseTimeDely;
        }

        public bool PluginBarrierControlEnabled
        {
            get { return NotifyPropertyGet(() => PluginBarrierControlEnabled); }
            set
            {
                NotifyPropertySet(() => PluginBarrierControlEnabled, value);
                // Turning the main switch off clears any delay error, since the delay rule only
                // applies while automatic control is active.
                ValidateAutomaticCloseTimeDelay();
            }
        }

        public bool PluginBarrierManualControlEnabled
        {
            get { return NotifyPropertyGet(() => PluginBarrierManualControlEnabled); }
            set { NotifyPropertySet(() => PluginBarrierManualControlEnabled, value); }
        }

        public bool PluginBarrierAutomaticControlEnabled
        {
            get { return NotifyPropertyGet(() => PluginBarrierAutomaticControlEnabled); }
            set
            {
                NotifyPropertySet(() => PluginBarrierAutomaticControlEnabled, value);
                ValidateAutomaticCloseTimeDelay();
            }
        }
        public bool BarrierSupportsAutoClose
        {
            get { return NotifyPropertyGet(() => BarrierSupportsAutoClose); }
            set { NotifyPropertySet(() => BarrierSupportsAutoClose, value); }
        }

        public int? PluginBarrierAutomaticCloseTimeDelay
        {
            get { return NotifyPropertyGet(() => PluginBarrierAutomaticCloseTimeDelay); }
            set
            {
                NotifyPropertySet(() => PluginBarrierAutomaticCloseTimeDelay, value);
                ValidateAutomaticCloseTimeDelay();
            }
        }

        /// <summary>
        /// Copies the edited values back onto the given settings object; a null delay is written as
        /// 0 by GetValueOrDefault.
        /// </summary>
        public void UpdateSettings(ChannelSettings settings)
        {
            settings.PluginBarrierControlEnabled = this.PluginBarrierControlEnabled;
            settings.PluginBarrierManualControlEnabled = this.PluginBarrierManualControlEnabled;
            settings.PluginBarrierAutomaticControlEnabled = this.PluginBarrierAutomaticControlEnabled;
            settings.IsBarrierSupportAutoClose = this.BarrierSupportsAutoClose;
            settings.PluginBarrierAutomaticCloseTimeDely = this.PluginBarrierAutomaticCloseTimeDelay.GetValueOrDefault();
        }
        /// <summary>
        /// The delay is invalid only when both control switches are on and the delay is missing or
        /// not positive. Example: both on with delay 0 marks it invalid; switching
        /// PluginBarrierControlEnabled off then marks it valid again. Manual control and auto-close
        /// support take no part in the rule.
        /// </summary>
        private void ValidateAutomaticCloseTimeDelay()
        {
            var automaticControlEnabled = this.PluginBarrierControlEnabled && this.PluginBarrierAutomaticControlEnabled;
            var containValidValue =
                this.PluginBarrierAutomaticCloseTimeDelay.HasValue &&
                this.PluginBarrierAutomaticCloseTimeDelay.Value > 0;
            if (!automaticControlEnabled || containValidValue)
            {
                MarkPropertyValid(() => this.PluginBarrierAutomaticCloseTimeDelay);
            }
            else
            {
                MarkPropertyInvalid(() => this.PluginBarrierAutomaticCloseTimeDelay);
            }
        }
    }
}
