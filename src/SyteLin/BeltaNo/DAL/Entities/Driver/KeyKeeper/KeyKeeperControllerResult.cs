using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "KeyKeeperControllerResult", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.KeyKeeper")]
    public class KeyKeeperControllerResult : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private KeyKeeperConfiguration ConfigurationField;

        private KeyKeeperCabinet[] KeyKeeperCabinetsField;

        private KeyKeeperPort[] KeyKeeperPortsField;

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
        public KeyKeeperConfiguration Configuration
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
        public KeyKeeperCabinet[] KeyKeeperCabinets
        {
            get
            {
                return KeyKeeperCabinetsField;
            }
            set
            {
                KeyKeeperCabinetsField = value;
            }
        }

        [DataMember]
        public KeyKeeperPort[] KeyKeeperPorts
        {
            get
            {
                return KeyKeeperPortsField;
            }
            set
            {
                KeyKeeperPortsField = value;
            }
        }
    }
}
