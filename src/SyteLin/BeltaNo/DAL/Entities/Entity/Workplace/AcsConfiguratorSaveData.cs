using System;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees;
using SyteLin.BeltaNo.DAL.Entities.Entity.Photo;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace
{
    [DataContract(Name = "AcsConfiguratorSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [KnownType(typeof(AcsConfiguratorInfo))]
    public class AcsConfiguratorSaveData : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private PhotoOrder m_driverLicensePhoto;
        private PhotoOrder m_foreignPassportPhoto;
        private bool m_isShowPinCode;
        private PhotoOrder m_passportPhoto;
        private DocumentType? m_useDefaultFIODocumentType;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionData; }
            set { m_extensionData = value; }
        }

        [DataMember]
        public PhotoOrder DriverLicensePhoto
        {
            get { return m_driverLicensePhoto; }
            set { m_driverLicensePhoto = value; }
        }

        [DataMember]
        public PhotoOrder ForeignPassportPhoto
        {
            get { return m_foreignPassportPhoto; }
            set { m_foreignPassportPhoto = value; }
        }

        [DataMember]
        public bool IsShowPinCode
        {
            get { return m_isShowPinCode; }
            set { m_isShowPinCode = value; }
        }

        [DataMember]
        public PhotoOrder PassportPhoto
        {
            get { return m_passportPhoto; }
            set { m_passportPhoto = value; }
        }
        [DataMember]
        public DocumentType? UseDefaultFIODocumentType
        {
            get { return m_useDefaultFIODocumentType; }
            set { m_useDefaultFIODocumentType = value; }
        }        
    }

    [DataContract(Name = "AcsConfiguratorInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class AcsConfiguratorInfo : AcsConfiguratorSaveData
    {
        private System.Guid m_id;

        [DataMember]
        public System.Guid Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
    }
}
