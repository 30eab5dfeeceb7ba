/*
 * Plain data holders mapped to external formats. DeviceDatabase, TamperSettings and
 * SecuredSettings carry XmlSerializer element names, and DigitalPort, DigitalPortsConfig and
 * DeviceIdentity carry Newtonsoft.Json keys. Each property only reads or writes its backing field,
 * with no validation or conversion, so values are kept exactly as they arrive.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace CameraStreaming
{
    #region class DeviceDatabase
    [XmlRoot(ElementName = "DeviceDatabase")]
    public class DeviceDatabase
    {
        private uAKvK2xnyx3L8JQD2v1v logicalInputs;

        /// <summary>
        /// XmlSerializer matches the element name, not the property name, so renaming the property
        /// leaves the XML shape unchanged.
        /// </summary>
        [XmlElement(ElementName = "LogicalInputs")]
        public uAKvK2xnyx3L8JQD2v1v LogicalInputs
        {
            get { return logicalInputs; }
            set { logicalInputs = value; }
        }
    }
    #endregion

    #region class TamperSettings
    [XmlRoot(ElementName = "Tamper")]
    public class TamperSettings
    {
        /// <summary>
        /// Flag-like values stay strings, so the element text is stored unparsed. Callers must
        /// interpret it and must handle null when the element is absent.
        /// </summary>
        private string enabled;
        /// <summary>
        /// Typed as object, so callers must check the runtime type before they use it.
        /// </summary>
        private object template;
        private string name;
        private string switchBlockingEnabled;

        [XmlElement(ElementName = "Enabled")]
        public string Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        [XmlElement(ElementName = "Template")]
        public object Template
        {
            get { return template; }
            set { template = value; }
        }

        [XmlElement(ElementName = "Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement(ElementName = "SwitchBlockingEnabled")]
        public string SwitchBlockingEnabled
        {
            get { return switchBlockingEnabled; }
            set { switchBlockingEnabled = value; }
        }
    }
    #endregion

    #region class DigitalPort
    internal class DigitalPort
    {
        private string portName;
        /// <summary>
        /// Stays 0 when the JSON has no "state" key.
        /// </summary>
        private int state;

        [JsonProperty("port")]
        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        [JsonProperty("state")]
        public int State
        {
            get { return state; }
            set { state = value; }
        }
    }
    #endregion

    #region class DigitalPortsConfig
    internal class DigitalPortsConfig
    {
        private DigitalPort[] ports;

        /// <summary>
        /// The JSON key "ports" drives serialization, so the C# property name can change without
        /// altering the wire format. A missing key leaves the array null.
        /// </summary>
        [JsonProperty("ports")]
        public DigitalPort[] DigitalPots
        {
            get { return ports; }
            set { ports = value; }
        }
    }
    #endregion

    #region class SecuredSettings
    [XmlRoot(ElementName = "Secured")]
    public class SecuredSettings
    {
        private string name;
        private string inverted;

        [XmlElement(ElementName = "Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement(ElementName = "Inverted")]
        public string Inverted
        {
            get { return inverted; }
            set { inverted = value; }
        }
    }
    #endregion

    #region class DeviceIdentity
    public class DeviceIdentity
    {
        private string id;

        [JsonProperty("id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
    }
    #endregion
}
