using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

/// <summary>
/// DTO настроек почты для рассылки автоматических уведомлений
/// </summary>
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DataContract(Name = "EmailDistributionAddressSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation")]
[KnownType(typeof(EmailDistributionAddressInfo))]
[DebuggerStepThrough]
public class EmailDistributionAddressSaveData : IExtensibleDataObject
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

    private string _description;
    private bool _isEnabled;
    private bool _isPrimary;
    private string _login;
    private string _name;
    private string _password;
    private string _smtpServer;
    private string _senderAddress;
    private SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.SmtpEncryptionType _encryptionType;
    private string _smtpClientSenderName;
    private Int32 _portNumber;

    [DataMember]
    public string Description
    {
        get { return this._description; }
        set { this._description = value; }
    }

    [DataMember]
    public bool IsEnabled
    {
        get { return this._isEnabled; }
        set { this._isEnabled = value; }
    }

    [DataMember]
    public bool IsPrimary
    {
        get { return this._isPrimary; }
        set { this._isPrimary = value; }
    }

    [DataMember]
    public string Login
    {
        get { return this._login; }
        set { this._login = value; }
    }

    [DataMember]
    public string Name
    {
        get { return this._name; }
        set { this._name = value; }
    }

    [DataMember]
    public string Password
    {
        get { return this._password; }
        set { this._password = value; }
    }

    [DataMember]
    public string SmtpServer
    {
        get { return this._smtpServer; }
        set { this._smtpServer = value; }
    }

    [DataMember]
    public string SenderAddress
    {
        get { return this._senderAddress; }
        set { this._senderAddress = value; }
    }

    [DataMember]
    public SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.SmtpEncryptionType EncryptionType
    {
        get { return this._encryptionType; }
        set { this._encryptionType = value; }
    }

    [DataMember]
    public string SmtpClientSenderName
    {
        get { return this._smtpClientSenderName; }
        set { this._smtpClientSenderName = value; }
    }

    [DataMember]
    public Int32 PortNumber
    {
        get { return this._portNumber; }
        set { this._portNumber = value; }
    }
}

/// <summary>
/// DTO настроек почты для рассылки автоматических уведомлений
/// </summary>
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[DataContract(Name = "EmailDistributionAddressInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation")]
[DebuggerStepThrough]
public class EmailDistributionAddressInfo : EmailDistributionAddressSaveData
{
    private Guid _id;

    [DataMember]
    public Guid Id
    {
        get { return this._id; }
        set { this._id = value; }
    }
}
