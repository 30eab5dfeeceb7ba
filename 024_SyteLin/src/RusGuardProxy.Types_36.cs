[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeGroup", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGu" +
    "ard.DAL.Entities.Entity.ACS.Employees")]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(EmployeeGroupReactionInfo))]
public class EmployeeGroup : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private string codeField;

    private System.DateTime createdDateField;

    private EmployeeGroup[] subGroupsField;

    private System.Guid groupIdField;

    private bool isEnabledField;

    private System.DateTime modifiedDateField;

    private string nameField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Code {
        get {
            return this.codeField;
        }
        set {
            this.codeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime CreatedDate {
        get {
            return this.createdDateField;
        }
        set {
            this.createdDateField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public EmployeeGroup[] SubGroups {
        get {
            return this.subGroupsField;
        }
        set {
            this.subGroupsField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid GroupId {
        get {
            return this.groupIdField;
        }
        set {
            this.groupIdField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool IsEnabled {
        get {
            return this.isEnabledField;
        }
        set {
            this.isEnabledField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime ModifiedDate {
        get {
            return this.modifiedDateField;
        }
        set {
            this.modifiedDateField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
}
