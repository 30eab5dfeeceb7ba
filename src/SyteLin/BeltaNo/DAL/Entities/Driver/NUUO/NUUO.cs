using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Driver.NUUO
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "NUUOVideoRecorder", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.NUUO")]
    public class NUUOVideoRecorder : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private NUUOCamera[] CamerasField;

        private ulong CentralIDField;

        private string DescriptionField;

        private ulong LocalIDField;

        private string NameField;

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
        public NUUOCamera[] Cameras
        {
            get
            {
                return CamerasField;
            }
            set
            {
                CamerasField = value;
            }
        }

        [DataMember]
        public ulong CentralID
        {
            get
            {
                return CentralIDField;
            }
            set
            {
                CentralIDField = value;
            }
        }

        [DataMember]
        public string Description
        {
            get
            {
                return DescriptionField;
            }
            set
            {
                DescriptionField = value;
            }
        }

        [DataMember]
        public ulong LocalID
        {
            get
            {
                return LocalIDField;
            }
            set
            {
                LocalIDField = value;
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
    }
    [DataContract(Name = "NUUOCamera", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.NUUO")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class NUUOCamera : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private ulong CentralIDField;

        private string DescriptionField;

        private ulong LocalIDField;

        private string NameField;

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
        public ulong CentralID
        {
            get
            {
                return CentralIDField;
            }
            set
            {
                CentralIDField = value;
            }
        }

        [DataMember]
        public string Description
        {
            get
            {
                return DescriptionField;
            }
            set
            {
                DescriptionField = value;
            }
        }

        [DataMember]
        public ulong LocalID
        {
            get
            {
                return LocalIDField;
            }
            set
            {
                LocalIDField = value;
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
    }
}
