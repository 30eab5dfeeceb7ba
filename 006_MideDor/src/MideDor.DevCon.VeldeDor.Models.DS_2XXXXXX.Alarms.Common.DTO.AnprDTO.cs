/*
 * XmlSerializer mappings for camera alert XML: a root alert with device and event fields, an ANPR
 * plate result nested under it, and violation and vehicle details nested under that. Each property
 * binds one element or attribute by the exact, case-sensitive name in its attribute, often
 * different from the property name. Each class has an AnyElements catch-all for child elements
 * that no property maps. Missing elements leave ints at 0 and strings and nested objects at null.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

/// <summary>
/// The root name "ANPR" matters only when this class is deserialized on its own. Nested under
/// EventNotification, the Anpr property's element name decides the match.
/// </summary>
[System.Xml.Serialization.XmlRootAttribute(ElementName="ANPR")]
public class AnprResult {
	
	/// <summary>
	/// The int fields default to 0, so an absent element cannot be told apart from a sent value of
	/// 0.
	/// </summary>
	private int countryField;

	/// <summary>
	/// The string fields stay null when their element is absent, and they take any text without
	/// conversion.
	/// </summary>
	private string licensePlateField;

	private int lineField;

	private int confidenceLevelField;

	private string plateTypeField;

	private string plateColorField;

	private int licenseBrightField;

	private string pilotSafeBeltField;

	private string vicePilotSafeBeltField;

	private string pilotSunVisorField;

	private string vicePilotSunVisorField;

	private string envProSignField;

	private string dangerMarkField;

	private string usingPhoneField;

	private string pendantField;

	private string tissueBoxField;

	private string labelField;

	private string decorationField;

	private string plateCharConfidenceField;

	private int speedLimitField;

	private IllegalInfo violationInfoField;

	private string vehicleTypeField;

	private string featurePicFileNameField;

	private int detectDirectionField;

	private int detectTypeField;

	private int barrierGateControlTypeField;

	private int alarmDataTypeField;

	private int illegalTimeField;

	private VehicleInfo vehicleInfoField;

	private System.Xml.XmlElement[] anyElementsField;

	/// <summary>
	/// XmlSerializer needs a public parameterless constructor to create instances while reading.
	/// </summary>
	public AnprResult() {
	}

	/// <summary>
	/// The text must parse as an integer. Non-numeric or empty text makes the whole deserialization
	/// fail, not just this property.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("country")]
	public int Country {
		get {
			return this.countryField;
		}
		set {
			this.countryField = value;
		}
	}
	
	/// <summary>
	/// The plate text is kept exactly as sent, with no trimming or validation.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("licensePlate")]
	public string LicensePlate {
		get {
			return this.licensePlateField;
		}
		set {
			this.licensePlateField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("line")]
	public int Line {
		get {
			return this.lineField;
		}
		set {
			this.lineField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("confidenceLevel")]
	public int ConfidenceLevel {
		get {
			return this.confidenceLevelField;
		}
		set {
			this.confidenceLevelField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("plateType")]
	public string PlateType {
		get {
			return this.plateTypeField;
		}
		set {
			this.plateTypeField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("plateColor")]
	public string PlateColor {
		get {
			return this.plateColorField;
		}
		set {
			this.plateColorField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("licenseBright")]
	public int LicenseBright {
		get {
			return this.licenseBrightField;
		}
		set {
			this.licenseBrightField = value;
		}
	}
	
	/// <summary>
	/// This element and its neighbours use all-lowercase names, and matching is case-sensitive, so
	/// "pilotSafeBelt" would not bind.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("pilotsafebelt")]
	public string PilotSafeBelt {
		get {
			return this.pilotSafeBeltField;
		}
		set {
			this.pilotSafeBeltField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("vicepilotsafebelt")]
	public string VicePilotSafeBelt {
		get {
			return this.vicePilotSafeBeltField;
		}
		set {
			this.vicePilotSafeBeltField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("pilotsunvisor")]
	public string PilotSunVisor {
		get {
			return this.pilotSunVisorField;
		}
		set {
			this.pilotSunVisorField = value;
		}
	}
	
	/// <summary>
	/// The element name ends in 't', unlike the property name. The string must match the device's
	/// tag letter for letter or the value stays null.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("vicepilotsunvisort")]
	public string VicePilotSunVisor {
		get {
			return this.vicePilotSunVisorField;
		}
		set {
			this.vicePilotSunVisorField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("envprosign")]
	public string EnvProSign {
		get {
			return this.envProSignField;
		}
		set {
			this.envProSignField = value;
		}
	}
	
	/// <summary>
	/// The XML tag is "dangmark"; the property name is the readable form.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("dangmark")]
	public string DangerMark {
		get {
			return this.dangerMarkField;
		}
		set {
			this.dangerMarkField = value;
		}
	}
	
	/// <summary>
	/// The XML tag is "uphone".
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("uphone")]
	public string UsingPhone {
		get {
			return this.usingPhoneField;
		}
		set {
			this.usingPhoneField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("pendant")]
	public string Pendant {
		get {
			return this.pendantField;
		}
		set {
			this.pendantField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("tissueBox")]
	public string TissueBox {
		get {
			return this.tissueBoxField;
		}
		set {
			this.tissueBoxField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("label")]
	public string Label {
		get {
			return this.labelField;
		}
		set {
			this.labelField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("decoration")]
	public string Decoration {
		get {
			return this.decorationField;
		}
		set {
			this.decorationField = value;
		}
	}
	
	/// <summary>
	/// Bound from "plateCharBelieve" and kept as one raw string, not split into per-character
	/// values.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("plateCharBelieve")]
	public string PlateCharConfidence {
		get {
			return this.plateCharConfidenceField;
		}
		set {
			this.plateCharConfidenceField = value;
		}
	}
	
	/// <summary>
	/// An integer element, with the same all-or-nothing failure on non-numeric text as Country.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("speedLimit")]
	public int SpeedLimit {
		get {
			return this.speedLimitField;
		}
		set {
			this.speedLimitField = value;
		}
	}
	
	/// <summary>
	/// Bound to a nested IllegalInfo and null when the device sends no illegalInfo element.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("illegalInfo")]
	public IllegalInfo ViolationInfo {
		get {
			return this.violationInfoField;
		}
		set {
			this.violationInfoField = value;
		}
	}
	
	/// <summary>
	/// A string here, while VehicleInfo maps an element of the same name as an int. Each binds only
	/// within its own parent element.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("vehicleType")]
	public string VehicleType {
		get {
			return this.vehicleTypeField;
		}
		set {
			this.vehicleTypeField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("featurePicFileName")]
	public string FeaturePicFileName {
		get {
			return this.featurePicFileNameField;
		}
		set {
			this.featurePicFileNameField = value;
		}
	}
	
	/// <summary>
	/// The XML tag is the short form "detectDir".
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("detectDir")]
	public int DetectDirection {
		get {
			return this.detectDirectionField;
		}
		set {
			this.detectDirectionField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("detectType")]
	public int DetectType {
		get {
			return this.detectTypeField;
		}
		set {
			this.detectTypeField = value;
		}
	}
	
	/// <summary>
	/// The XML tag is "barrierGateCtrlType".
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("barrierGateCtrlType")]
	public int BarrierGateControlType {
		get {
			return this.barrierGateControlTypeField;
		}
		set {
			this.barrierGateControlTypeField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("alarmDataType")]
	public int AlarmDataType {
		get {
			return this.alarmDataTypeField;
		}
		set {
			this.alarmDataTypeField = value;
		}
	}
	
	/// <summary>
	/// The XML tag is "dwIllegalTime", read as a plain integer with no time conversion.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("dwIllegalTime")]
	public int IllegalTime {
		get {
			return this.illegalTimeField;
		}
		set {
			this.illegalTimeField = value;
		}
	}
	
	/// <summary>
	/// Bound to a nested VehicleInfo and null when absent.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("vehicleInfo")]
	public VehicleInfo VehicleInfo {
		get {
			return this.vehicleInfoField;
		}
		set {
			this.vehicleInfoField = value;
		}
	}
	
	/// <summary>
	/// Child elements with no matching property are collected here as raw XmlElement objects rather
	/// than dropped. The array stays null when there are none.
	/// </summary>
	[System.Xml.Serialization.XmlAnyElementAttribute()]
	public System.Xml.XmlElement[] AnyElements {
		get {
			return this.anyElementsField;
		}
		set {
			this.anyElementsField = value;
		}
	}
}

/// <summary>
/// Mapped to an EventNotificationAlert root element. Every scalar field is a string, so no value in
/// this class can fail numeric parsing.
/// </summary>
[System.Xml.Serialization.XmlRootAttribute(ElementName="EventNotificationAlert")]
public class EventNotification {
	
	/// <summary>
	/// The field holds the text of the root's xmlns attribute.
	/// </summary>
	private string xmlNamespaceField;

    private string ipAddressField;

    private string portNumberField;

    private string protocolField;

    private string macAddressField;

    private string channelIdField;

    private string timestampField;

    private string activePostCountField;

    private string eventTypeField;

    private string eventStateField;

    private string eventDescriptionField;

    private string channelNameField;

	private AnprResult anprField;

	private string versionField;

    private System.Xml.XmlElement[] anyElementsField;

	public EventNotification() {
	}
	
	/// <summary>
	/// This and Version are read from attributes on the root; every other property comes from a
	/// child element.
	/// </summary>
	[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="xmlns")]
	public string XmlNamespace {
		get {
			return this.xmlNamespaceField;
		}
		set {
			this.xmlNamespaceField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute(ElementName="ipAddress")]
	public string IpAddress {
		get {
			return this.ipAddressField;
		}
		set {
			this.ipAddressField = value;
		}
	}
	
	/// <summary>
	/// The port is bound from "portNo" as text, so the caller must parse it.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute(ElementName="portNo")]
	public string PortNumber {
		get {
			return this.portNumberField;
		}
		set {
			this.portNumberField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute(ElementName="protocol")]
	public string Protocol {
		get {
			return this.protocolField;
		}
		set {
			this.protocolField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute(ElementName="macAddress")]
	public string MacAddress {
		get {
			return this.macAddressField;
		}
		set {
			this.macAddressField = value;
		}
	}
	
	/// <summary>
	/// The tag uses a capital "ID", and case must match.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute(ElementName="channelID")]
	public string ChannelId {
		get {
			return this.channelIdField;
		}
		set {
			this.channelIdField = value;
		}
	}
	
	/// <summary>
	/// Bound from "dateTime" as the raw string, with no date parsing.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute(ElementName="dateTime")]
	public string Timestamp {
		get {
			return this.timestampField;
		}
		set {
			this.timestampField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute(ElementName="activePostCount")]
	public string ActivePostCount {
		get {
			return this.activePostCountField;
		}
		set {
			this.activePostCountField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute(ElementName="eventType")]
	public string EventType {
		get {
			return this.eventTypeField;
		}
		set {
			this.eventTypeField = value;
		}
	}
	
	/// <summary>
	/// The state text is kept as sent. Comparisons such as the line-crossing "active" check are
	/// exact.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute(ElementName="eventState")]
	public string EventState {
		get {
			return this.eventStateField;
		}
		set {
			this.eventStateField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute(ElementName="eventDescription")]
	public string EventDescription {
		get {
			return this.eventDescriptionField;
		}
		set {
			this.eventDescriptionField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute(ElementName="channelName")]
	public string ChannelName {
		get {
			return this.channelNameField;
		}
		set {
			this.channelNameField = value;
		}
	}
	
	/// <summary>
	/// Bound from the nested "ANPR" element, and null for alerts that carry none.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute(ElementName="ANPR")]
	public AnprResult Anpr {
		get {
			return this.anprField;
		}
		set {
			this.anprField = value;
		}
	}
	
	/// <summary>
	/// An attribute on the root, not an element.
	/// </summary>
	[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="version")]
	public string Version {
		get {
			return this.versionField;
		}
		set {
			this.versionField = value;
		}
	}
	
	/// <summary>
	/// This catch-all collects every root child element that no property above maps.
	/// </summary>
	[System.Xml.Serialization.XmlAnyElementAttribute()]
	public System.Xml.XmlElement[] AnyElements {
		get {
			return this.anyElementsField;
		}
		set {
			this.anyElementsField = value;
		}
	}
}

/// <summary>
/// Maps the violation details nested in ANPR.
/// </summary>
[System.Xml.Serialization.XmlRootAttribute(ElementName="illegalInfo")]
public class IllegalInfo {
	
	private int illegalCodeField;

	private string illegalNameField;

	private string illegalDescriptionField;

    private System.Xml.XmlElement[] anyElementsField;

	public IllegalInfo() {
	}
	
	/// <summary>
	/// An integer element; non-numeric text fails the whole deserialization.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("illegalCode")]
	public int IllegalCode {
		get {
			return this.illegalCodeField;
		}
		set {
			this.illegalCodeField = value;
		}
	}

	[System.Xml.Serialization.XmlElementAttribute("illegalName")]
	public string IllegalName {
		get {
			return this.illegalNameField;
		}
		set {
			this.illegalNameField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("illegalDescription")]
	public string IllegalDescription {
		get {
			return this.illegalDescriptionField;
		}
		set {
			this.illegalDescriptionField = value;
		}
	}
	
	/// <summary>
	/// Collects unmapped child elements of illegalInfo.
	/// </summary>
	[System.Xml.Serialization.XmlAnyElementAttribute()]
	public System.Xml.XmlElement[] AnyElements {
		get {
			return this.anyElementsField;
		}
		set {
			this.anyElementsField = value;
		}
	}
}

/// <summary>
/// Maps the vehicle details nested in ANPR. Most of its values are integers, so this class is the
/// most sensitive to non-numeric text.
/// </summary>
[System.Xml.Serialization.XmlRootAttribute(ElementName="vehicleInfo")]
public class VehicleInfo {
	
	private int indexField;

	private int vehicleTypeField;

	private int colorDepthField;

	private string colorField;

	private int speedField;

	private int lengthField;

	private string vehicleLogoRecognitionField;

	private int vehicleSubLogoRecognitionField;

	private int vehicleModelField;

    private System.Xml.XmlElement[] anyElementsField;

	public VehicleInfo() {
	}
	
	[System.Xml.Serialization.XmlElementAttribute("index")]
	public int Index {
		get {
			return this.indexField;
		}
		set {
			this.indexField = value;
		}
	}

	/// <summary>
	/// An int here, unlike the string vehicleType in AnprResult.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("vehicleType")]
	public int VehicleType {
		get {
			return this.vehicleTypeField;
		}
		set {
			this.vehicleTypeField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("colorDepth")]
	public int ColorDepth {
		get {
			return this.colorDepthField;
		}
		set {
			this.colorDepthField = value;
		}
	}
	
	/// <summary>
	/// The colour is kept as raw text, and System.Drawing.Color is not used.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("color")]
	public string Color {
		get {
			return this.colorField;
		}
		set {
			this.colorField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("speed")]
	public int Speed {
		get {
			return this.speedField;
		}
		set {
			this.speedField = value;
		}
	}
	
	[System.Xml.Serialization.XmlElementAttribute("length")]
	public int Length {
		get {
			return this.lengthField;
		}
		set {
			this.lengthField = value;
		}
	}
	
	/// <summary>
	/// A string, while the sub-logo and model below are ints.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("vehicleLogoRecog")]
	public string VehicleLogoRecognition {
		get {
			return this.vehicleLogoRecognitionField;
		}
		set {
			this.vehicleLogoRecognitionField = value;
		}
	}
	
	/// <summary>
	/// The XML tag is "vehileSubLogoRecog", and the string must match the sent tag exactly.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("vehileSubLogoRecog")]
	public int VehicleSubLogoRecognition {
		get {
			return this.vehicleSubLogoRecognitionField;
		}
		set {
			this.vehicleSubLogoRecognitionField = value;
		}
	}
	
	/// <summary>
	/// The XML tag is "vehileModel", spelled the same way as the sub-logo tag.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("vehileModel")]
	public int VehicleModel {
		get {
			return this.vehicleModelField;
		}
		set {
			this.vehicleModelField = value;
		}
	}
	
	/// <summary>
	/// Collects unmapped child elements of vehicleInfo.
	/// </summary>
	[System.Xml.Serialization.XmlAnyElementAttribute()]
	public System.Xml.XmlElement[] AnyElements {
		get {
			return this.anyElementsField;
		}
		set {
			this.anyElementsField = value;
		}
	}
}
