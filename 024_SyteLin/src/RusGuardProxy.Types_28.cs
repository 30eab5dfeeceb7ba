[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.Runtime.Serialization.DataContractAttribute(Name="AcsWeekFull", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.En" +
    "tity.ACS.Schedule")]
public class WeekFull : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private DaySchedule fridayField;

    private DaySchedule mondayField;

    private DaySchedule saturdayField;

    private DaySchedule sundayField;

    private DaySchedule thursdayField;

    private DaySchedule tuesdayField;
    
    private DaySchedule wednesdayField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DaySchedule Friday {
        get {
            return this.fridayField;
        }
        set {
            this.fridayField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DaySchedule Monday {
        get {
            return this.mondayField;
        }
        set {
            this.mondayField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DaySchedule Saturday {
        get {
            return this.saturdayField;
        }
        set {
            this.saturdayField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DaySchedule Sunday {
        get {
            return this.sundayField;
        }
        set {
            this.sundayField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DaySchedule Thursday {
        get {
            return this.thursdayField;
        }
        set {
            this.thursdayField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DaySchedule Tuesday {
        get {
            return this.tuesdayField;
        }
        set {
            this.tuesdayField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DaySchedule Wednesday {
        get {
            return this.wednesdayField;
        }
        set {
            this.wednesdayField = value;
        }
    }
}
