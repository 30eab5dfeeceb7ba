/*
 * The XML body of a TMA or TMPA alarm. It has no fixed root, so ParseXML supplies the root name
 * from the event type and one class reads both. ParseXML uses only CurrTemperature when it builds
 * the event.
 */
using System.Xml.Serialization;

public class ThermalRuleInfo { 
    [XmlElement(ElementName="thermometryUnit", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public string ThermometryUnit { get; set; } 

    [XmlElement(ElementName="ruleTemperature", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public string RuleTemperature { get; set; } 

    /// <summary>
    /// Parsed as a double, so a non-numeric currTemperature makes deserialization throw, and
    /// ProcessMessage then logs the failure.
    /// </summary>
    [XmlElement(ElementName="currTemperature", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public double CurrTemperature { get; set; } 

    [XmlElement(ElementName="ruleCalibType", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public string RuleCalibType { get; set; } 

    [XmlElement(ElementName="ruleType", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public string RuleType { get; set; } 

    [XmlElement(ElementName="MaximumTemperaturePoint", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public MaximumTemperaturePoint PeakPoint { get; set; } 

    [XmlElement(ElementName="AbsoluteHigh", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public AbsoluteHighPosition AbsoluteHigh { get; set; } 
}
