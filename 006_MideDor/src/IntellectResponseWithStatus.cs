/*
 * Defines the XmlSerializer shapes for a device's video-event alarm status. Each alarm kind is an
 * optional element whose text is a boolean, and sensor inputs are a list of item elements.
 * Elements and attributes that no property names are collected into the Extra arrays on each type
 * instead of being discarded, so unknown device content stays reachable after deserialization.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// The element's text is read as an XML boolean, so only true, false, 1 or 0 are accepted; any
/// other text makes deserialization throw.
/// </summary>
public class BoolStatusElement
{
    private bool _status;

    [XmlAnyAttribute]
    public XmlAttribute[] ExtraAttributes;

    [XmlText]
    public bool Status
    {
        get { return _status; }
        set { _status = value; }
    }
}

public class AlarmItemList
{
    private List<AlarmItem> _items;

    [XmlAnyElement]
    public XmlElement[] ExtraElements;

    [XmlAnyAttribute]
    public XmlAttribute[] ExtraAttributes;

    /// <summary>
    /// Items are repeated item children placed directly under the list element, with no wrapper
    /// element around them.
    /// </summary>
    [XmlElement(ElementName = "item")]
    public List<AlarmItem> Items
    {
        get { return _items; }
        set { _items = value; }
    }
}

public class VideoEventAlarms
{
    private AlarmItemList _sensorAlarmIn;
    private BoolStatusElement _sceneChange;
    private BoolStatusElement _perimeterAlarm;
    private BoolStatusElement _tripwireAlarm;
    private BoolStatusElement _oscAlarm;
    private BoolStatusElement _clarityAbnormal;
    private BoolStatusElement _colorAbnormal;
    private BoolStatusElement _vfdAlarm;
    private BoolStatusElement _aoiEntryAlarm;
    private BoolStatusElement _aoiLeaveAlarm;
    private BoolStatusElement _passLineAlarm;

    [XmlAnyElement]
    public XmlElement[] ExtraElements;

    [XmlAnyAttribute]
    public XmlAttribute[] ExtraAttributes;

    /// <summary>
    /// IsNullable lets an element marked xsi:nil deserialize to null. An absent element also leaves
    /// the property null, so callers must check every alarm before reading it.
    /// </summary>
    [XmlElement(ElementName = "sensorAlarmIn", IsNullable = true)]
    public AlarmItemList SensorAlarmIn
    {
        get { return _sensorAlarmIn; }
        set { _sensorAlarmIn = value; }
    }

    /// <summary>
    /// DefaultValue affects only serialization: a null value that equals this default is left out
    /// instead of being written as nil.
    /// </summary>
    [XmlElement(ElementName = "sceneChange", IsNullable = true)]
    [DefaultValue((string)null)]
    public BoolStatusElement SceneChange
    {
        get { return _sceneChange; }
        set { _sceneChange = value; }
    }

    [DefaultValue((string)null)]
    [XmlElement(ElementName = "perimeterAlarm", IsNullable = true)]
    public BoolStatusElement PerimeterAlarm
    {
        get { return _perimeterAlarm; }
        set { _perimeterAlarm = value; }
    }

    [DefaultValue((string)null)]
    [XmlElement(ElementName = "tripwireAlarm", IsNullable = true)]
    public BoolStatusElement TripwireAlarm
    {
        get { return _tripwireAlarm; }
        set { _tripwireAlarm = value; }
    }

    [XmlElement(ElementName = "oscAlarm", IsNullable = true)]
    public BoolStatusElement OscAlarm
    {
        get { return _oscAlarm; }
        set { _oscAlarm = value; }
    }

    [DefaultValue((string)null)]
    [XmlElement(ElementName = "clarityAbnormal", IsNullable = true)]
    public BoolStatusElement ClarityAbnormal
    {
        get { return _clarityAbnormal; }
        set { _clarityAbnormal = value; }
    }

    [XmlElement(ElementName = "colorAbnormal", IsNullable = true)]
    [DefaultValue((string)null)]
    public BoolStatusElement ColorAbnormal
    {
        get { return _colorAbnormal; }
        set { _colorAbnormal = value; }
    }

    [XmlElement(ElementName = "vfdAlarm", IsNullable = true)]
    [DefaultValue((string)null)]
    public BoolStatusElement VfdAlarm
    {
        get { return _vfdAlarm; }
        set { _vfdAlarm = value; }
    }

    [XmlElement(ElementName = "aoiEntryAlarm", IsNullable = true)]
    public BoolStatusElement AoiEntryAlarm
    {
        get { return _aoiEntryAlarm; }
        set { _aoiEntryAlarm = value; }
    }

    [XmlElement(ElementName = "aoiLeaveAlarm", IsNullable = true)]
    [DefaultValue((string)null)]
    public BoolStatusElement AoiLeaveAlarm
    {
        get { return _aoiLeaveAlarm; }
        set { _aoiLeaveAlarm = value; }
    }

    /// <summary>
    /// The XML name is passlineAlarm with a lower-case l, unlike the property name; element
    /// matching is case-sensitive.
    /// </summary>
    [DefaultValue((string)null)]
    [XmlElement(ElementName = "passlineAlarm", IsNullable = true)]
    public BoolStatusElement PassLineAlarm
    {
        get { return _passLineAlarm; }
        set { _passLineAlarm = value; }
    }
}
