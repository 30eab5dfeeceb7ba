using System;
using System.Runtime.Serialization;
using System.Xml;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries
{
    [DataContract(Name = "IncidentTemplateSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    [KnownType(typeof(IncidentTemplateInfo))]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    public class IncidentTemplateSaveData : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private string m_description;
        private string m_name;
        private XmlElement m_template;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionData; }
            set { m_extensionData = value; }
        }

        [DataMember]
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        
        [DataMember]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        
        [DataMember]
        public XmlElement Template
        {
            get { return m_template; }
            set { m_template = value; }
        }
    }

    [DataContract(Name = "IncidentTemplateInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class IncidentTemplateInfo : IncidentTemplateSaveData
    {
        private System.Guid m_iD;

        [DataMember]
        public System.Guid ID
        {
            get { return m_iD; }
            set { m_iD = value; }
        }
    }
}
