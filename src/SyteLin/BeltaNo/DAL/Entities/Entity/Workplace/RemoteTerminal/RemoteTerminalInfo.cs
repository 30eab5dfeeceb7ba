using System;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.Photo;
using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification;
using SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.RemoteTerminal
{
    [DataContract(Name = "RemoteTerminalInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.RemoteTerminal")]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    public class RemoteTerminalInfo : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private PhotoidentificationPersonalData[] m_personalData;
        private PhotoOrder m_photoContent;
        private WorkZoneSlimInfo[] m_workZones;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionData; }
            set { m_extensionData = value; }
        }

        [DataMember]
        public PhotoidentificationPersonalData[] PersonalData
        {
            get { return m_personalData; }
            set { m_personalData = value; }
        }

        [DataMember]
        public PhotoOrder PhotoContent
        {
            get { return m_photoContent; }
            set { m_photoContent = value; }
        }

        [DataMember]
        public WorkZoneSlimInfo[] WorkZones
        {
            get { return m_workZones; }
            set { m_workZones = value; }
        }
    }

    [DataContract(Name = "RemoteTerminalSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.RemoteTerminal")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class RemoteTerminalSaveData : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private PhotoidentificationPersonalData[] m_personalData;
        private Guid? m_photoContentId;
        private Guid[] m_workZonesIDS;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionData; }
            set { m_extensionData = value; }
        }

        [DataMember]
        public PhotoidentificationPersonalData[] PersonalData
        {
            get { return m_personalData; }
            set { m_personalData = value; }
        }
        
        [DataMember]
        public Guid? PhotoContentId
        {
            get { return m_photoContentId; }
            set { m_photoContentId = value; }
        }
        
        [DataMember]
        public Guid[] WorkZonesIDS
        {
            get { return m_workZonesIDS; }
            set { m_workZonesIDS = value; }
        }
    }
}
