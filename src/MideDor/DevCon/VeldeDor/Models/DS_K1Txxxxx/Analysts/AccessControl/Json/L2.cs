/*
 * Describes the JSON shape of an access controller notification. An envelope with the sender's
 * network identity, channel, timestamp, event type and state nests one AccessControllerEvent
 * holding person, card, verification and status details. Newtonsoft.Json maps keys through the
 * JsonProperty names, and several C# names differ from their keys, such as EmployeeId for
 * employeeNo.
 */
using Newtonsoft.Json;
using System;

namespace MideDor.DevCon.VeldeDor.Models.DS_K1Txxxxx.Analysts.AccessControl.Json
{
    internal class AccessControllerEvent
    {
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
        /// <summary>
        /// Int properties come out as 0 when their key is missing, and a value that can't be
        /// converted to int makes deserialization throw.
        /// </summary>
        [JsonProperty("majorEventType")]
        public int MajorEventType { get; set; }
        [JsonProperty("subEventType")]
        public int SubEventType { get; set; }
        [JsonProperty("employeeNo")]
        public int EmployeeId { get; set; }
        /// <summary>
        /// Holds the text form of the employee number. It is read independently of employeeNo, so
        /// either may be missing while the other is set.
        /// </summary>
        [JsonProperty("employeeNoString")]
        public string EmployeeIdText { get; set; }
        [JsonProperty("name")]
        public string EmployeeFullName { get; set; }
        [JsonProperty("userType")]
        public string EmployeeType { get; set; }
        [JsonProperty("cardNo")]
        public string CardNumber { get; set; }
        [JsonProperty("netUser")]
        public string NetUser { get; set; }
        [JsonProperty("remoteHostAddr")]
        public string RemoteHostAddress { get; set; }
        [JsonProperty("verifyNo")]
        public string VerifyNumber { get; set; }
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

    /// <summary>
    /// Shares its name with the thermal event envelope; the namespaces keep the two apart. This one
    /// carries an access controller event instead of face captures.
    /// </summary>
    internal class JsonEvent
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
        /// Unlike the camel-case keys around it, this key starts with a capital letter; the
        /// property stays null when the key is absent.
        /// </summary>
        [JsonProperty("AccessControllerEvent")]
        public AccessControllerEvent AccessControllerEvent { get; set; }
    }
}
