namespace SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX {

    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_Display_SlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.MELREMEX")]
    public partial class MELREMEX_Display_SlimInfo : SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Entity_Base {
        
        private MELREMEX_EventViewer_SlimInfo[] EventViewersField;
        
        private MELREMEX_Monitor_SlimInfo[] MonitorsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public MELREMEX_EventViewer_SlimInfo[] EventViewers {
            get {
                return this.EventViewersField;
            }
            set {
                this.EventViewersField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public MELREMEX_Monitor_SlimInfo[] Monitors {
            get {
                return this.MonitorsField;
            }
            set {
                this.MonitorsField = value;
            }
        }
    }
}
