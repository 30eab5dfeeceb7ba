using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace
{
    [DataContract(Name = "WorkplaceModuleSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace")]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [KnownType(typeof(WorkplaceModuleInfo))]
    public class WorkplaceModuleSaveData : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private string m_comment;
        private bool m_isMobile;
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
        public bool IsMobile
        {
            get { return m_isMobile; }
            set { m_isMobile = value; }
        }
        
        [DataMember]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
    }
}
