using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

/// <summary>
/// DTO сущности AcsEmployeeDocuments
/// </summary>
[DataContract(Name = "AcsEmployeeDocumentsSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees")]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[KnownType(typeof(EmployeeDocumentsData))]
public class EmployeeDocumentsSaveData : IExtensibleDataObject
{
    #region P:ExtensionData:ExtensionDataObject
    private ExtensionDataObject _extensionData;

    public ExtensionDataObject ExtensionData
    {
        [DebuggerStepThrough]
        get
        {
            return this._extensionData;
        }
        [DebuggerStepThrough]
        set
        {
            this._extensionData = value;
        }
    }
    #endregion

    private DateTime? _authorityDate;
    private DateTime? _expiryDate;
    private DateTime? _receivedDate;
    private string _documentNumber;
    private string _documentType;
    private string _issuingAuthority;
    private string _series;
    private string _comment;
    private string _reference;
    private string _fileName;
    private DateTime? _createdDate;
    private DateTime? _modifiedDate;
    private string _location;
    private string _notes;
    private string _status;
    private string _category;
    private string _title;
    private string _code;
    private string _owner;
    private string _holder;
    private DateTime? _startDate;
    private DateTime? _endDate;
    private string _tag;
    private string _label;
    private string _language;
    private string _format;
    private string _migrationCardDate;
    private string _source;
    private string _region;
    private string _department;
    private string _unit;
    private string _remark;

    [DataMember]
    public DateTime? AuthorityDate
    {
        get { return this._authorityDate; }
        set { this._authorityDate = value; }
    }

    [DataMember]
    public DateTime? ExpiryDate
    {
        get { return this._expiryDate; }
        set { this._expiryDate = value; }
    }

    [DataMember]
    public DateTime? ReceivedDate
    {
        get { return this._receivedDate; }
        set { this._receivedDate = value; }
    }

    [DataMember]
    public string DocumentNumber
    {
        get { return this._documentNumber; }
        set { this._documentNumber = value; }
    }

    [DataMember]
    public string DocumentType
    {
        get { return this._documentType; }
        set { this._documentType = value; }
    }

    [DataMember]
    public string IssuingAuthority
    {
        get { return this._issuingAuthority; }
        set { this._issuingAuthority = value; }
    }

    [DataMember]
    public string Series
    {
        get { return this._series; }
        set { this._series = value; }
    }

    [DataMember]
    public string Comment
    {
        get { return this._comment; }
        set { this._comment = value; }
    }

    [DataMember]
    public string Reference
    {
        get { return this._reference; }
        set { this._reference = value; }
    }

    [DataMember]
    public string FileName
    {
        get { return this._fileName; }
        set { this._fileName = value; }
    }

    [DataMember]
    public DateTime? CreatedDate
    {
        get { return this._createdDate; }
        set { this._createdDate = value; }
    }

    [DataMember]
    public DateTime? ModifiedDate
    {
        get { return this._modifiedDate; }
        set { this._modifiedDate = value; }
    }

    [DataMember]
    public string Location
    {
        get { return this._location; }
        set { this._location = value; }
    }

    [DataMember]
    public string Notes
    {
        get { return this._notes; }
        set { this._notes = value; }
    }

    [DataMember]
    public string Status
    {
        get { return this._status; }
        set { this._status = value; }
    }

    [DataMember]
    public string Category
    {
        get { return this._category; }
        set { this._category = value; }
    }

    [DataMember]
    public string Title
    {
        get { return this._title; }
        set { this._title = value; }
    }

    [DataMember]
    public string Code
    {
        get { return this._code; }
        set { this._code = value; }
    }

    [DataMember]
    public string Owner
    {
        get { return this._owner; }
        set { this._owner = value; }
    }

    [DataMember]
    public string Holder
    {
        get { return this._holder; }
        set { this._holder = value; }
    }

    [DataMember]
    public DateTime? StartDate
    {
        get { return this._startDate; }
        set { this._startDate = value; }
    }

    [DataMember]
    public DateTime? EndDate
    {
        get { return this._endDate; }
        set { this._endDate = value; }
    }

    [DataMember]
    public string Tag
    {
        get { return this._tag; }
        set { this._tag = value; }
    }

    [DataMember]
    public string Label
    {
        get { return this._label; }
        set { this._label = value; }
    }

    [DataMember]
    public string Language
    {
        get { return this._language; }
        set { this._language = value; }
    }

    [DataMember]
    public string Format
    {
        get { return this._format; }
        set { this._format = value; }
    }

    [DataMember]
    public string MigrationCardDate
    {
        get { return this._migrationCardDate; }
        set { this._migrationCardDate = value; }
    }

    [DataMember]
    public string Source
    {
        get { return this._source; }
        set { this._source = value; }
    }

    [DataMember]
    public string Region
    {
        get { return this._region; }
        set { this._region = value; }
    }

    [DataMember]
    public string Department
    {
        get { return this._department; }
        set { this._department = value; }
    }

    [DataMember]
    public string Unit
    {
        get { return this._unit; }
        set { this._unit = value; }
    }

    [DataMember]
    public string Remark
    {
        get { return this._remark; }
        set { this._remark = value; }
    }
}

/// <summary>
/// DTO сущности AcsEmployeeDocuments
/// </summary>
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DataContract(Name = "AcsEmployeeDocumentsData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees")]
public class EmployeeDocumentsData : EmployeeDocumentsSaveData
{
    private Guid _documentId;

    [DataMember]
    public Guid DocumentId
    {
        get { return this._documentId; }
        set { this._documentId = value; }
    }
}
