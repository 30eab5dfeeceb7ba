using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Net;
using IPAddress = System.Net.IPAddressData;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity;

namespace SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "UsbCanConverterAddress", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
    public class UsbCanConverterAddress : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private int ChannelField;

        private string SerialNumberField;

        private string VendorField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public int Channel
        {
            get
            {
                return ChannelField;
            }
            set
            {
                ChannelField = value;
            }
        }

        [DataMember]
        public string SerialNumber
        {
            get
            {
                return SerialNumberField;
            }
            set
            {
                SerialNumberField = value;
            }
        }

        [DataMember]
        public string Vendor
        {
            get
            {
                return VendorField;
            }
            set
            {
                VendorField = value;
            }
        }
    }
    [DebuggerStepThrough]
    [DataContract(Name = "LanCanConverter", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class LanCanConverter : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private CanConverterAddress AddressField;

        private ulong ControllerMacField;

        private ushort ControllerPortField;

        private bool EncryptionField;

        private byte FirmwareMajorVersionField;

        private byte FirmwareMinorVersionField;

        private IPAddress GatewayField;

        private string HardwareTypeField;

        private IPAddress MaskField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public CanConverterAddress Address
        {
            get
            {
                return AddressField;
            }
            set
            {
                AddressField = value;
            }
        }

        [DataMember]
        public ulong ControllerMac
        {
            get
            {
                return ControllerMacField;
            }
            set
            {
                ControllerMacField = value;
            }
        }

        [DataMember]
        public ushort ControllerPort
        {
            get
            {
                return ControllerPortField;
            }
            set
            {
                ControllerPortField = value;
            }
        }

        [DataMember]
        public bool Encryption
        {
            get
            {
                return EncryptionField;
            }
            set
            {
                EncryptionField = value;
            }
        }

        [DataMember]
        public byte FirmwareMajorVersion
        {
            get
            {
                return FirmwareMajorVersionField;
            }
            set
            {
                FirmwareMajorVersionField = value;
            }
        }

        [DataMember]
        public byte FirmwareMinorVersion
        {
            get
            {
                return FirmwareMinorVersionField;
            }
            set
            {
                FirmwareMinorVersionField = value;
            }
        }

        [DataMember]
        public IPAddress Gateway
        {
            get
            {
                return GatewayField;
            }
            set
            {
                GatewayField = value;
            }
        }

        [DataMember]
        public string HardwareType
        {
            get
            {
                return HardwareTypeField;
            }
            set
            {
                HardwareTypeField = value;
            }
        }

        [DataMember]
        public IPAddress Mask
        {
            get
            {
                return MaskField;
            }
            set
            {
                MaskField = value;
            }
        }
    }
    [DataContract(Name = "FindControllersResult", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class FindControllersResult : IExtensibleDataObject
    {
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DebuggerStepThrough]
        [DataContract(Name = "FindControllersResult.FailedConverterInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
        public class FailedConverterInfo : IExtensibleDataObject
        {
            private ExtensionDataObject extensionDataField;

            private CanConverterAddress ConverterAddressField;

            private string ErrorField;

            public ExtensionDataObject ExtensionData
            {
                get
                {
                    return extensionDataField;
                }
                set
                {
                    extensionDataField = value;
                }
            }

            [DataMember]
            public CanConverterAddress ConverterAddress
            {
                get
                {
                    return ConverterAddressField;
                }
                set
                {
                    ConverterAddressField = value;
                }
            }

            [DataMember]
            public string Error
            {
                get
                {
                    return ErrorField;
                }
                set
                {
                    ErrorField = value;
                }
            }
        }

        private ExtensionDataObject extensionDataField;

        private CanDeviceInfo[] ControllersField;

        private CanDeviceInfo[] FailedControllersField;

        private FailedConverterInfo[] FailedConvertersField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public CanDeviceInfo[] Controllers
        {
            get
            {
                return ControllersField;
            }
            set
            {
                ControllersField = value;
            }
        }

        [DataMember]
        public CanDeviceInfo[] FailedControllers
        {
            get
            {
                return FailedControllersField;
            }
            set
            {
                FailedControllersField = value;
            }
        }

        [DataMember]
        public FailedConverterInfo[] FailedConverters
        {
            get
            {
                return FailedConvertersField;
            }
            set
            {
                FailedConvertersField = value;
            }
        }
    }
    [DebuggerStepThrough]
    [DataContract(Name = "CanDeviceInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class CanDeviceInfo : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private string ErrorField;

        private string NameField;

        private CanDeviceNetConfig NetConfigField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public string Error
        {
            get
            {
                return ErrorField;
            }
            set
            {
                ErrorField = value;
            }
        }

        [DataMember]
        public string Name
        {
            get
            {
                return NameField;
            }
            set
            {
                NameField = value;
            }
        }

        [DataMember]
        public CanDeviceNetConfig NetConfig
        {
            get
            {
                return NetConfigField;
            }
            set
            {
                NetConfigField = value;
            }
        }
    }
    [DebuggerStepThrough]
    [DataContract(Name = "CanDeviceNetConfig", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class CanDeviceNetConfig : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private byte BusAddressField;

        private CanConverterAddress ConverterAddressField;

        private LDriverFullInfo DriverFullInfoField;

        private string HardwareTypeField;

        private bool IsEncryptedField;

        private byte MajorVersionField;

        private byte MinorVersionField;

        private byte RawHardwareTypeField;

        private uint SIDField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public byte BusAddress
        {
            get
            {
                return BusAddressField;
            }
            set
            {
                BusAddressField = value;
            }
        }

        [DataMember]
        public CanConverterAddress ConverterAddress
        {
            get
            {
                return ConverterAddressField;
            }
            set
            {
                ConverterAddressField = value;
            }
        }

        [DataMember]
        public LDriverFullInfo DriverFullInfo
        {
            get
            {
                return DriverFullInfoField;
            }
            set
            {
                DriverFullInfoField = value;
            }
        }

        [DataMember]
        public string HardwareType
        {
            get
            {
                return HardwareTypeField;
            }
            set
            {
                HardwareTypeField = value;
            }
        }

        [DataMember]
        public bool IsEncrypted
        {
            get
            {
                return IsEncryptedField;
            }
            set
            {
                IsEncryptedField = value;
            }
        }

        [DataMember]
        public byte MajorVersion
        {
            get
            {
                return MajorVersionField;
            }
            set
            {
                MajorVersionField = value;
            }
        }

        [DataMember]
        public byte MinorVersion
        {
            get
            {
                return MinorVersionField;
            }
            set
            {
                MinorVersionField = value;
            }
        }

        [DataMember]
        public byte RawHardwareType
        {
            get
            {
                return RawHardwareTypeField;
            }
            set
            {
                RawHardwareTypeField = value;
            }
        }

        [DataMember]
        public uint SID
        {
            get
            {
                return SIDField;
            }
            set
            {
                SIDField = value;
            }
        }
    }
    [DataContract(Name = "GetControllerConfigurationsResult", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class GetControllerConfigurationsResult : IExtensibleDataObject
    {
        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DebuggerStepThrough]
        [DataContract(Name = "GetControllerConfigurationsResult.Config", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
        public class Config : IExtensibleDataObject
        {
            private ExtensionDataObject extensionDataField;

            private LDriverFullInfo[] ConfigurationField;

            private CanDeviceNetConfig NetConfigField;

            public ExtensionDataObject ExtensionData
            {
                get
                {
                    return extensionDataField;
                }
                set
                {
                    extensionDataField = value;
                }
            }

            [DataMember]
            public LDriverFullInfo[] Configuration
            {
                get
                {
                    return ConfigurationField;
                }
                set
                {
                    ConfigurationField = value;
                }
            }

            [DataMember]
            public CanDeviceNetConfig NetConfig
            {
                get
                {
                    return NetConfigField;
                }
                set
                {
                    NetConfigField = value;
                }
            }
        }

        [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
        [DebuggerStepThrough]
        [DataContract(Name = "GetControllerConfigurationsResult.FailedConfig", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
        public class FailedConfig : IExtensibleDataObject
        {
            private ExtensionDataObject extensionDataField;

            private string ErrorField;

            private CanDeviceNetConfig NetConfigField;

            public ExtensionDataObject ExtensionData
            {
                get
                {
                    return extensionDataField;
                }
                set
                {
                    extensionDataField = value;
                }
            }

            [DataMember]
            public string Error
            {
                get
                {
                    return ErrorField;
                }
                set
                {
                    ErrorField = value;
                }
            }

            [DataMember]
            public CanDeviceNetConfig NetConfig
            {
                get
                {
                    return NetConfigField;
                }
                set
                {
                    NetConfigField = value;
                }
            }
        }

        private ExtensionDataObject extensionDataField;

        private Config[] ConfigurationsField;

        private FailedConfig[] FailedDevicesField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public Config[] Configurations
        {
            get
            {
                return ConfigurationsField;
            }
            set
            {
                ConfigurationsField = value;
            }
        }

        [DataMember]
        public FailedConfig[] FailedDevices
        {
            get
            {
                return FailedDevicesField;
            }
            set
            {
                FailedDevicesField = value;
            }
        }
    }
}
