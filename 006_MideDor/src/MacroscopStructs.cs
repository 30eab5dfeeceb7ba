/*
 * Newtonsoft.Json mapping classes for an event notification message. EventNotificationRecord holds
 * the envelope, such as address, port, channel, time and event type. Under the
 * "AccessControllerEvent" key it nests an AccessControlEventDetail with the card, employee, reader
 * and verification fields. Each JsonProperty attribute fixes the JSON key, so the C# names can
 * differ, as remoteHostAddr becomes RemoteHostAddress and serialNo becomes SerialNumber.
 */
using System;
using Newtonsoft.Json;

internal class AccessControlEventDetail
{
    [JsonProperty("deviceName")]
    public string DeviceName { get; set; }

    /// <summary>
    /// Major and sub event types stay raw integers, and nothing here maps them to named values.
    /// </summary>
    [JsonProperty("majorEventType")]
    public int MajorEventType { get; set; }

    [JsonProperty("subEventType")]
    public int SubEventType { get; set; }

    /// <summary>
    /// Typed int, so a non-numeric or out-of-range employeeNo makes deserialization fail, while
    /// employeeNoString is kept as text.
    /// </summary>
    [JsonProperty("employeeNo")]
    public int EmployeeNo { get; set; }

    [JsonProperty("employeeNoString")]
    public string EmployeeNoString { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("userType")]
    public string UserType { get; set; }

    [JsonProperty("cardReaderNo")]
    public string CardReaderNo { get; set; }

    [JsonProperty("cardNo")]
    public string CardNo { get; set; }

    [JsonProperty("netUser")]
    public string NetUser { get; set; }

    [JsonProperty("remoteHostAddr")]
    public string RemoteHostAddress { get; set; }

    [JsonProperty("verifyNo")]
    public string VerifyNo { get; set; }

    [JsonProperty("serialNo")]
    public string SerialNumber { get; set; }

    [JsonProperty("currentVerifyMode")]
    public string CurrentVerifyMode { get; set; }

    [JsonProperty("currentEvent")]
    public string CurrentEvent { get; set; }

    [JsonProperty("frontSerialNo")]
    public string FrontSerialNo { get; set; }

    [JsonProperty("attendanceStatus")]
    public string AttendanceStatus { get; set; }

    [JsonProperty("label")]
    public string Label { get; set; }

    [JsonProperty("statusValue")]
    public string StatusValue { get; set; }

    [JsonProperty("mask")]
    public string Mask { get; set; }

    [JsonProperty("helmet")]
    public string Helmet { get; set; }

    [JsonProperty("purePwdVerifyEnable")]
    public string PurePwdVerifyEnable { get; set; }
}

internal class EventNotificationRecord
{
    [JsonProperty("ipAddress")]
    public string IpAddress { get; set; }

    [JsonProperty("portNo")]
    public long PortNo { get; set; }

    [JsonProperty("protocol")]
    public string Protocol { get; set; }

    [JsonProperty("macAddress")]
    public string MacAddress { get; set; }

    [JsonProperty("channelID")]
    public long ChannelId { get; set; }

    /// <summary>
    /// Parsing into DateTimeOffset keeps the offset sent with the time, and a missing key leaves
    /// default(DateTimeOffset).
    /// </summary>
    [JsonProperty("dateTime")]
    public DateTimeOffset DateTime { get; set; }

    [JsonProperty("activePostCount")]
    public long ActivePostCount { get; set; }

    [JsonProperty("eventType")]
    public string EventType { get; set; }

    [JsonProperty("eventState")]
    public string EventState { get; set; }

    [JsonProperty("eventDescription")]
    public string EventDescription { get; set; }

    /// <summary>
    /// Stays null when a message has no such key, so a reader must check it before use.
    /// </summary>
    [JsonProperty("AccessControllerEvent")]
    public AccessControlEventDetail AccessControllerEvent { get; set; }
}
