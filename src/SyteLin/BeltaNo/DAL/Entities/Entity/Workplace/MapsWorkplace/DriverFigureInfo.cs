using System;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace
{
    [DataContract(Name = "DriverFigureInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class DriverFigureInfo : DriverFigureSaveData
    {
        private string m_driverAssemblyQualifiedName;
        private string m_driverName;
        private System.Guid m_id;

        [DataMember]
        public string DriverAssemblyQualifiedName
        {
            get { return m_driverAssemblyQualifiedName; }
            set { m_driverAssemblyQualifiedName = value; }
        }
        
        [DataMember]
        public string DriverName
        {
            get { return m_driverName; }
            set { m_driverName = value; }
        }
        
        [DataMember]
        public System.Guid Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
    }
}
