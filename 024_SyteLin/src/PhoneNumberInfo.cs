using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

/// <summary>
/// DTO сущности PhoneNumber
/// </summary>
[KnownType(typeof(PhoneNumberInfo))]
[DataContract(Name = "PhoneNumberSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation")]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
public class PhoneNumberSaveData : IExtensibleDataObject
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

    private string _countryCode;
    private string _areaCode;
    private string _description;
    private string _number;
    private Int32 _kind;

    [DataMember]
    public string CountryCode
    {
        get { return this._countryCode; }
        set { this._countryCode = value; }
    }

    [DataMember]
    public string AreaCode
    {
        get { return this._areaCode; }
        set { this._areaCode = value; }
    }

    [DataMember]
    public string Description
    {
        get { return this._description; }
        set { this._description = value; }
    }

    [DataMember]
    public string Number
    {
        get { return this._number; }
        set { this._number = value; }
    }

    [DataMember]
    public Int32 Kind
    {
        get { return this._kind; }
        set { this._kind = value; }
    }
}

/// <summary>
/// DTO сущности PhoneNumber
/// </summary>
[DataContract(Name = "PhoneNumberInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation")]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
public class PhoneNumberInfo : PhoneNumberSaveData
{
    private Guid _id;

    [DataMember]
    public Guid Id
    {
        get { return this._id; }
        set { this._id = value; }
    }
}
