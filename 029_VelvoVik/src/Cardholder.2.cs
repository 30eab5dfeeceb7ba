/*
 * Holds one cardholder record whose properties map to camelCase JSON keys through Newtonsoft.Json
 * attributes, each a plain get/set over its own backing field with no validation. The id is kept
 * apart from the mapped properties and is read or written only through GetId and SetId.
 * GetDisplayName builds a label from the last and first names.
 */
using Newtonsoft.Json;
using System.Diagnostics;

/// <summary>
/// The debugger shows first name, last name and id in that order, while GetDisplayName puts the
/// last name first.
/// </summary>
[DebuggerDisplay("{FirstName} {LastName} {Id}")]
internal class Cardholder : NamedItem
{
    private int _id;
    private string _firstName;
    private string _middleName;
    private string _lastName;
    /// <summary>
    /// Expiry and activation dates stay as the strings carried in JSON; nothing here parses or
    /// checks their format.
    /// </summary>
    private string _expiryDate;
    private string _activateDate;
    private string _pin;
    private string _telephone;
    private string _extension;
    private string _fax;
    /// <summary>
    /// Nullable flags keep null apart from false, so an unset flag is not read as a no.
    /// </summary>
    private bool? _isAntiPassbackUser;
    private bool? _isAlarmUser;
    private bool? _isLockdownExempt;
    private bool? _hasImage;
    private IdValue[] _customFields;
    private UserPermissions _doorAccessPermissionSet;

    /// <summary>
    /// These are methods rather than a property, so the id has no JsonProperty key and is not bound
    /// from JSON by this class's attributes.
    /// </summary>
    public int GetId()
    {
        return _id;
    }

    public void SetId(int id)
    {
        _id = id;
    }

    [JsonProperty("firstName")]
    public string FirstName
    {
        get { return _firstName; }
        set { _firstName = value; }
    }

    [JsonProperty("middleName")]
    public string MiddleName
    {
        get { return _middleName; }
        set { _middleName = value; }
    }

    [JsonProperty("lastName")]
    public string LastName
    {
        get { return _lastName; }
        set { _lastName = value; }
    }

    [JsonProperty("expiryDate")]
    public string ExpiryDate
    {
        get { return _expiryDate; }
        set { _expiryDate = value; }
    }

    [JsonProperty("activateDate")]
    public string ActivateDate
    {
        get { return _activateDate; }
        set { _activateDate = value; }
    }

    [JsonProperty("pin")]
    public string Pin
    {
        get { return _pin; }
        set { _pin = value; }
    }

    [JsonProperty("telephone")]
    public string Telephone
    {
        get { return _telephone; }
        set { _telephone = value; }
    }

    [JsonProperty("extension")]
    public string Extension
    {
        get { return _extension; }
        set { _extension = value; }
    }

    [JsonProperty("fax")]
    public string Fax
    {
        get { return _fax; }
        set { _fax = value; }
    }

    [JsonProperty("isAntiPassbackUser")]
    public bool? IsAntiPassbackUser
    {
        get { return _isAntiPassbackUser; }
        set { _isAntiPassbackUser = value; }
    }

    [JsonProperty("isAlarmUser")]
    public bool? IsAlarmUser
    {
        get { return _isAlarmUser; }
        set { _isAlarmUser = value; }
    }

    [JsonProperty("isLockdownExempt")]
    public bool? IsLockdownExempt
    {
        get { return _isLockdownExempt; }
        set { _isLockdownExempt = value; }
    }

    [JsonProperty("hasImage")]
    public bool? HasImage
    {
        get { return _hasImage; }
        set { _hasImage = value; }
    }

    [JsonProperty("customFields")]
    public IdValue[] CustomFields
    {
        get { return _customFields; }
        set { _customFields = value; }
    }

    [JsonProperty("doorAccessPermissionSet")]
    public UserPermissions DoorAccessPermissionSet
    {
        get { return _doorAccessPermissionSet; }
        set { _doorAccessPermissionSet = value; }
    }

    public string GetDisplayName()
    {
        // String.Format writes a null name as empty, so a missing first name gives "Smith " with a
        // trailing space; the middle name is left out.
        return string.Format("{0} {1}", LastName, FirstName);
    }
}
