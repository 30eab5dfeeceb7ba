[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeScheduleSaveData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.Rus" +
    "Guard.DAL.Entities.Entity.ACS.Employees")]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(EmployeeSchedule))]
public class EmployeeScheduleSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private System.DateTime fromDateField;

    private string descriptionField;

    private System.Guid scheduleIdField;

    private System.DateTime toDateField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime FromDate {
        get {
            return this.fromDateField;
        }
        set {
            this.fromDateField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid ScheduleId {
        get {
            return this.scheduleIdField;
        }
        set {
            this.scheduleIdField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime ToDate {
        get {
            return this.toDateField;
        }
        set {
            this.toDateField = value;
        }
    }
}
