using System;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace
{
    [DataContract(Name = "DriverFigureSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace")]
    [KnownType(typeof(DriverFigureInfo))]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class DriverFigureSaveData : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private System.Guid m_driverID;
        private bool m_showDriverName;
        private double m_x;
        private double m_y;
        private int m_z;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionData; }
            set { m_extensionData = value; }
        }

        [DataMember]
        public System.Guid DriverId
        {
            get { return m_driverID; }
            set { m_driverID = value; }
        }
        
        [DataMember]
        public bool ShowDriverName
        {
            get { return m_showDriverName; }
            set { m_showDriverName = value; }
        }
        
        [DataMember]
        public double X
        {
            get { return m_x; }
            set { m_x = value; }
        }
        
        [DataMember]
        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }
        
        [DataMember]
        public int Z
        {
            get { return m_z; }
            set { m_z = value; }
        }
    }
}
