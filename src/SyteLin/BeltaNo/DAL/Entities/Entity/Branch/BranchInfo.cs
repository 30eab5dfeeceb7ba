using System;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Branch
{
    [DataContract(Name = "BranchInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Branch")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class BranchInfo : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private string m_comment;
        private System.Guid m_iD;
        private string m_name;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionData; }
            set { m_extensionData = value; }
        }

        [DataMember]
        public string Comment
        {
            get { return m_comment; }
            set { m_comment = value; }
        }

        [DataMember]
        public System.Guid ID
        {
            get { return m_iD; }
            set { m_iD = value; }
        }

        [DataMember]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
    }
}
