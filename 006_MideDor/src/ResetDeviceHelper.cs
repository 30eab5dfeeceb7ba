/*
 * XML shapes for a motion-status reply: a response root holding an mdstatus element, whose move
 * child becomes an int. Each class has an XmlAnyElement array, so XmlSerializer keeps unrecognised
 * child elements there. If move is missing, Move stays 0. If mdstatus is missing, Status stays
 * null.
 */
using Gardalor.IpDevices.NetworkPorts;
using System.Xml;
using System.Xml.Serialization;

  [XmlRoot(ElementName = "mdstatus")]
  public class MotionDetectionStatus
  {
    private int _move;
    private System.Xml.XmlElement[] _anyElements;

    /// <summary>
    /// Text in move that is not an integer makes XmlSerializer throw during deserialization.
    /// </summary>
    [XmlElement(ElementName = "move")]
    public int Move
    {
      get
      {
        return this._move;
      }
      set
      {
        this._move = value;
      }
    }
    [XmlAnyElement]
    public System.Xml.XmlElement[] AnyElements
    {
      get
      {
        return this._anyElements;
      }
      set
      {
        this._anyElements = value;
      }
    }
  }


  [XmlRoot(ElementName="response")]
  public class MotionStatusResponse
  {
    private MotionDetectionStatus _status;
    private System.Xml.XmlElement[] _extraElements;

    [XmlElement(ElementName="mdstatus")]
    public MotionDetectionStatus Status
    {
      get {
        return this._status;
      }
      set {
        this._status = value;
      }
    }
    [XmlAnyElement()]
    public System.Xml.XmlElement[] ExtraElements
    {
      get {
        return this._extraElements;
      }
      set {
        this._extraElements = value;
      }
    }
  }
