using System;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking
{
    [DataContract(Name = "WorkZonesAccessPointSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    public class WorkZonesAccessPointSaveData : WorkZonesAccessPointBase
    {
        private System.Guid m_driverID;

        [DataMember]
        public System.Guid DriverID
        {
            get { return m_driverID; }
            set { m_driverID = value; }
        }
    }
}
