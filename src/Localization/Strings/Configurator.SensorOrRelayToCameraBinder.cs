/*
 * Supplies the localized strings grouped under SensorOrRelayToCameraBinder as static, get-only
 * properties. Each property forwards Configurator.SensorOrRelayToCameraBinder plus its own name to
 * LocalizationManager.Instance.Translate. The sensor-related and relay-related texts come in
 * parallel pairs that read distinct keys. The class is not partial, so all of its members must sit
 * in this declaration.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static class SensorOrRelayToCameraBinder
        {
            /// <summary>
            /// SensorChannelToBind and RelayChannelToBind, further down, are separate keys. The
            /// class does nothing to pick between the sensor and relay variants.
            /// </summary>
            public static string SensorChannelToBind
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.SensorChannelToBind"); }
            }
            public static string Name
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.Name"); }
            }
            /// <summary>
            /// AlarmInputNumber pairs with AlarmOutputNumber further down. Each reads only its own
            /// key.
            /// </summary>
            public static string AlarmInputNumber
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.AlarmInputNumber"); }
            }
            public static string NewSensor
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.NewSensor"); }
            }
            /// <summary>
            /// From here on the getters use a block body with an explicit return. That behaves
            /// exactly like the one-line form above: one Translate call per read, result returned
            /// unchanged.
            /// </summary>
            public static string BindingSensorToChannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.BindingSensorToChannel");
                }
            }
            public static string ChannelNotFoundErrorCaption
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.ChannelNotFoundErrorCaption");
                }
            }
            /// <summary>
            /// SensorChannelNotFoundErrorText and RelayChannelNotFoundErrorText share
            /// ChannelNotFoundErrorCaption as the only caption key in this class. No separate relay
            /// caption is declared here.
            /// </summary>
            public static string SensorChannelNotFoundErrorText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.SensorChannelNotFoundErrorText");
                }
            }
            public static string NewRelay
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.NewRelay");
                }
            }
            public static string BindingRelayToChannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.BindingRelayToChannel");
                }
            }
            public static string RelayChannelNotFoundErrorText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.RelayChannelNotFoundErrorText");
                }
            }
            public static string RelayChannelToBind
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.RelayChannelToBind");
                }
            }
            public static string AlarmOutputNumber
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.AlarmOutputNumber");
                }
            }
            /// <summary>
            /// CantBindSensorWithFolder and CantBindRelayWithFolder, below, are two keys. Editing
            /// one literal leaves the other lookup unaffected.
            /// </summary>
            public static string CantBindSensorWithFolder
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.CantBindSensorWithFolder");
                }
            }
            public static string CantBindRelayWithFolder
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.SensorOrRelayToCameraBinder.CantBindRelayWithFolder");
                }
            }
        }
    }
}
