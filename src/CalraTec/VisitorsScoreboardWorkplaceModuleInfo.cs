#pragma warning disable 1591

namespace CalraTec {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".Workplace.VisitorsScoreboars")]
    public partial class WorkZoneVisitorsCountDTO {
        
        private int employeesCountField;
        
        private bool employeesCountFieldSpecified;
        
        private int guestsCountField;
        
        private bool guestsCountFieldSpecified;
        
        private int totalField;
        
        private bool totalFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int EmployeesCount {
            get {
                return this.employeesCountField;
            }
            set {
                this.employeesCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmployeesCountSpecified {
            get {
                return this.employeesCountFieldSpecified;
            }
            set {
                this.employeesCountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int GuestsCount {
            get {
                return this.guestsCountField;
            }
            set {
                this.guestsCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GuestsCountSpecified {
            get {
                return this.guestsCountFieldSpecified;
            }
            set {
                this.guestsCountFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int Total {
            get {
                return this.totalField;
            }
            set {
                this.totalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalSpecified {
            get {
                return this.totalFieldSpecified;
            }
            set {
                this.totalFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VisitorsScoreboardWorkplaceModuleInfo))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".Workplace.VisitorsScoreboars")]
    public partial class VisitorsScoreboardWorkplaceModuleSaveData {
        
        private byte[] backgroundColorField;

        private string captionField;
        
        private byte[] captionColorField;
        
        private byte[] employeesCountColorField;
        
        private byte[] employeesCountLabelColorField;
        
        private byte[] guestsCountColorField;
        
        private byte[] guestsCountLabelColorField;
        
        private byte[] totalVisitorsColorField;
        
        private byte[] totalVisitorsLabelColorField;
        
        private string workZoneIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=0)]
        public byte[] BackgroundColor {
            get {
                return this.backgroundColorField;
            }
            set {
                this.backgroundColorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Caption {
            get {
                return this.captionField;
            }
            set {
                this.captionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=2)]
        public byte[] CaptionColor {
            get {
                return this.captionColorField;
            }
            set {
                this.captionColorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=3)]
        public byte[] EmployeesCountColor {
            get {
                return this.employeesCountColorField;
            }
            set {
                this.employeesCountColorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=4)]
        public byte[] EmployeesCountLabelColor {
            get {
                return this.employeesCountLabelColorField;
            }
            set {
                this.employeesCountLabelColorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=5)]
        public byte[] GuestsCountColor {
            get {
                return this.guestsCountColorField;
            }
            set {
                this.guestsCountColorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=6)]
        public byte[] GuestsCountLabelColor {
            get {
                return this.guestsCountLabelColorField;
            }
            set {
                this.guestsCountLabelColorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=7)]
        public byte[] TotalVisitorsColor {
            get {
                return this.totalVisitorsColorField;
            }
            set {
                this.totalVisitorsColorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true, Order=8)]
        public byte[] TotalVisitorsLabelColor {
            get {
                return this.totalVisitorsLabelColorField;
            }
            set {
                this.totalVisitorsLabelColorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string WorkZoneID {
            get {
                return this.workZoneIDField;
            }
            set {
                this.workZoneIDField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".Workplace.VisitorsScoreboars")]
    public partial class VisitorsScoreboardWorkplaceModuleInfo : VisitorsScoreboardWorkplaceModuleSaveData {
        private string workZoneNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string WorkZoneName {
            get {
                return this.workZoneNameField;
            }
            set {
                this.workZoneNameField = value;
            }
        }
    }
}

#pragma warning restore 1591
