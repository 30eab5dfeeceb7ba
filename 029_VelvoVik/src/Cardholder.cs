/*
 * Holds a cardholder record read and written as JSON through Json.NET, with each public property
 * bound to its camel-case key. Dates stay raw strings and flags are nullable, so an absent key
 * leaves null. The cardholder id lives in an unattributed private field outside the JSON, reached
 * only through its get and set methods.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;

[DebuggerDisplay("{FirstName} {LastName} {Id}")]
class Cardholder : EntityBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _cardholderId;

    [JsonProperty("firstName")]
    public String FirstName { get; set; }

    [JsonProperty("middleName")]
    public String MiddleName { get; set; }

    [JsonProperty("lastName")]
    public String LastName { get; set; }

    [JsonProperty("expiryDate")]
    public String ExpiryDate { get; set; }

    [JsonProperty("activateDate")]
    public String ActivateDate { get; set; }

    [JsonProperty("pin")]
    public String Pin { get; set; }

    [JsonProperty("telephone")]
    public String Telephone { get; set; }

    [JsonProperty("extension")]
    public String Extension { get; set; }

    [JsonProperty("fax")]
    public String Fax { get; set; }

    [JsonProperty("isAntiPassbackUser")]
    public Boolean? IsAntiPassbackUser { get; set; }

    [JsonProperty("isAlarmUser")]
    public Boolean? IsAlarmUser { get; set; }

    [JsonProperty("isLockdownExempt")]
    public Boolean? IsLockdownExempt { get; set; }

    [JsonProperty("hasImage")]
    public Boolean? HasImage { get; set; }

    [JsonProperty("customFields")]
    public LookupValue[] CustomFields { get; set; }

    [JsonProperty("doorAccessPermissionSet")]
    public DoorAccessPermissionSet DoorAccessPermissionSet { get; set; }


    public int GetCardholderId() => _cardholderId;
    public void SetCardholderId(int d) => _cardholderId = d;

    /// <summary>
    /// Puts the last name first and leaves out the middle name: LastName "Smith" and FirstName
    /// "Ann" give "Smith Ann", and a null part formats as empty.
    /// </summary>
    public string GetFullName()
    {
        return string.Format("{0} {1}", LastName, FirstName);
    }
}
