/*
 * Declares the settable description of a network device: its identity, model, versions, address,
 * port, credentials, and online and enabled state.
 */
using System;





/// <summary>
/// Its constructor discards value, so applying the attribute records only its presence.
/// </summary>
internal class McObfuscationAttribute : System.Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}

public interface IDeviceInfo
{
  string Description
  {
    get;
    set;
  }
  string Manufacturer
  {
    get;
    set;
  }
  bool IsOnline
  {
    get;
    set;
  }
  bool IsEnabled
  {
    get;
    set;
  }
  string HostAddress
  {
    get;
    set;
  }
  string UserName
  {
    get;
    set;
  }
  string ModelName
  {
    get;
    set;
  }
  string Password
  {
    get;
    set;
  }
  string FirmwareVersion
  {
    get;
    set;
  }
  string HardwareVersion
  {
    get;
    set;
  }
  string MacAddress
  {
    get;
    set;
  }
  string SerialNumber
  {
    get;
    set;
  }
  string Type
  {
    get;
    set;
  }
  string ConnectionPort
  {
    get;
    set;
  }

}
