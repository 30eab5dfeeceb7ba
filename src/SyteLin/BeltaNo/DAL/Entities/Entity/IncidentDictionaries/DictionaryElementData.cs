using System;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.Report.Incidents;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries
{
    [DataContract(Name = "DictionaryElementSaveInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    [KnownType(typeof(DictionaryElementInfo))]
    [KnownType(typeof(SecurityGroupDictionaryElementInfo))]
    [KnownType(typeof(OrganizationDictionaryElementInfo))]
    [KnownType(typeof(IncidentTypeInfo))]
    [KnownType(typeof(OrganizationElementSaveInfo))]
    [KnownType(typeof(SecurityGroupDictionaryElementSaveInfo))]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class DictionaryElementSaveInfo : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private string m_description;
        private bool m_isIgnoreIncidentRigths;
        private string m_name;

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
        public bool IsIgnoreIncidentRigths
        {
            get { return m_isIgnoreIncidentRigths; }
            set { m_isIgnoreIncidentRigths = value; }
        }
        
        [DataMember]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
    }

    [DataContract(Name = "DictionaryElementInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    [KnownType(typeof(SecurityGroupDictionaryElementInfo))]
    [KnownType(typeof(OrganizationDictionaryElementInfo))]
    [KnownType(typeof(IncidentTypeInfo))]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class DictionaryElementInfo : DictionaryElementSaveInfo
    {
        private System.Guid m_iD;

        [DataMember]
        public System.Guid ID
        {
            get { return m_iD; }
            set { m_iD = value; }
        }
    }
    [DataContract(Name = "OrganizationDictionaryElementInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class OrganizationDictionaryElementInfo : DictionaryElementInfo
    {
        private Nullable<System.Guid> m_organizationTypeID;
        private string m_organizationTypeName;

        [DataMember]
        public Nullable<System.Guid> OrganizationTypeID
        {
            get { return m_organizationTypeID; }
            set { m_organizationTypeID = value; }
        }
        
        [DataMember]
        public string OrganizationTypeName
        {
            get { return m_organizationTypeName; }
            set { m_organizationTypeName = value; }
        }
    }
    [DataContract(Name = "OrganizationElementSaveInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class OrganizationElementSaveInfo : DictionaryElementSaveInfo
    {
        private Nullable<System.Guid> m_organizationTypeID;

        [DataMember]
        public Nullable<System.Guid> OrganizationTypeID
        {
            get { return m_organizationTypeID; }
            set { m_organizationTypeID = value; }
        }
    }

    [DataContract(Name = "SecurityGroupDictionaryElementInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    public class SecurityGroupDictionaryElementInfo : DictionaryElementInfo
    {
        private Nullable<System.Guid> m_parentID;

        [DataMember]
        public Nullable<System.Guid> ParentID
        {
            get { return m_parentID; }
            set { m_parentID = value; }
        }
    }

    [DataContract(Name = "SecurityGroupDictionaryElementSaveInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries")]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    public class SecurityGroupDictionaryElementSaveInfo : DictionaryElementSaveInfo
    {
        private Nullable<System.Guid> m_parentID;

        [DataMember]
        public Nullable<System.Guid> ParentID
        {
            get { return m_parentID; }
            set { m_parentID = value; }
        }
    }
}
