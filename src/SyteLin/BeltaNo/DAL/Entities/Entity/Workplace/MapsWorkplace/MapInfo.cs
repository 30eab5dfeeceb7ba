using System;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace
{
    [DataContract(Name = "MapSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace")]
    [KnownType(typeof(MapInfo))]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class MapSaveData : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private string m_comment;
        private string m_name;
        private int? m_textWrappingLength;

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
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        
        [DataMember]
        public int? TextWrappingLength
        {
            get { return m_textWrappingLength; }
            set { m_textWrappingLength = value; }
        }
    }

    [DataContract(Name = "MapInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class MapInfo : MapSaveData 
    {
        private DriverFigureInfo[] m_driverFigures;
        private System.Guid m_id;
        private MapInfo[] m_maps;
        private System.Guid? m_parentId;

        [DataMember]
        public DriverFigureInfo[] DriverFigures
        {
            get { return m_driverFigures; }
            set { m_driverFigures = value; }
        }
        
        [DataMember]
        public System.Guid Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        
        [DataMember]
        public MapInfo[] Maps
        {
            get { return m_maps; }
            set { m_maps = value; }
        }
        
        [DataMember]
        public System.Guid? ParentId
        {
            get { return m_parentId; }
            set { m_parentId = value; }
        }
    }
}
