using CalraTec;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name = "AcsEmployeeDocumentsData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    public class AcsEmployeeDocumentsData : AcsEmployeeDocumentsSaveData
    {
        private System.Guid IDField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }
    }
}
