using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DataContract(Name = "AcsEmployeePhotosInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees")]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
public class EmployeePhotosInfo : IExtensibleDataObject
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

    private string _firstName;
    private Guid _id;
    private bool _isActive;
    private string _lastName;
    private AscEmployeePhotoModificationDateTimeInfo[] _photos;
    private string _caption;

    [DataMember]
    public string FirstName
    {
        get { return this._firstName; }
        set { this._firstName = value; }
    }

    [DataMember]
    public Guid Id
    {
        get { return this._id; }
        set { this._id = value; }
    }

    [DataMember]
    public bool IsActive
    {
        get { return this._isActive; }
        set { this._isActive = value; }
    }

    [DataMember]
    public string LastName
    {
        get { return this._lastName; }
        set { this._lastName = value; }
    }

    [DataMember]
    public AscEmployeePhotoModificationDateTimeInfo[] Photos
    {
        get { return this._photos; }
        set { this._photos = value; }
    }

    [DataMember]
    public string Caption
    {
        get { return this._caption; }
        set { this._caption = value; }
    }
}

/// <summary>
/// Информация об одной фотографии
/// </summary>
[DataContract(Name = "AscEmployeePhotoModificationDateTimeInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees")]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
public class AscEmployeePhotoModificationDateTimeInfo : IExtensibleDataObject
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

    private DateTime _modificationDate;
    private Int32 _sequence;

    [DataMember]
    public DateTime ModificationDate
    {
        get { return this._modificationDate; }
        set { this._modificationDate = value; }
    }

    [DataMember]
    public Int32 Sequence
    {
        get { return this._sequence; }
        set { this._sequence = value; }
    }
}
