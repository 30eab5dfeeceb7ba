using System;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace
{
    [DataContract(Name = "WorkplaceInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace")]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    public class WorkplaceInfo : WorkplaceSaveData 
    {
        private System.Guid m_id;
        private bool m_isBuiltIn;
        private WorkplaceModuleInfo[] m_modules;

        [DataMember]
        public System.Guid Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        
        [DataMember]
        public bool IsBuiltIn
        {
            get { return m_isBuiltIn; }
            set { m_isBuiltIn = value; }
        }
        
        [DataMember]
        public WorkplaceModuleInfo[] Modules
        {
            get { return m_modules; }
            set { m_modules = value; }
        }
    }
}
