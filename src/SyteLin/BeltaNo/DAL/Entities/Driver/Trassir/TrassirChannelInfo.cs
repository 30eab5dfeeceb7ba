using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Driver.Trassir
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [DataContract(Name = "TrassirChannelInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.Trassir")]
    public class TrassirChannelInfo : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private string NameField;

        private string TrassirIDField;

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
        public string TrassirID
        {
            get
            {
                return TrassirIDField;
            }
            set
            {
                TrassirIDField = value;
            }
        }
    }
}
