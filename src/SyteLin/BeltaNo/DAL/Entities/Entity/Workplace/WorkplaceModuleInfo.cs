using System;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace
{
    [DataContract(Name = "WorkplaceModuleInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace")]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    public class WorkplaceModuleInfo : WorkplaceModuleSaveData
    {
        private System.Guid m_id;
        private WorkplaceModuleType m_workplaceModuleType;

        [DataMember]
        public System.Guid Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        
        [DataMember]
        public WorkplaceModuleType WorkplaceModuleType
        {
            get { return m_workplaceModuleType; }
            set { m_workplaceModuleType = value; }
        }
    }
}
