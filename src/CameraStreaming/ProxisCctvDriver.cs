/*
 * Plugin driver that makes two camera types known to the host. The static constructor fills
 * DeviceNames with one display name per type ID and registers each pair in DeviceRegistry2.
 * Initialize then registers the MJPEG type through ChannelRegistrar and the H264 type through the
 * generic DeviceRegistration path, and both take their description from DeviceNames.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
  public class ProxisCctvDriver : DeviceEvents.DeviceDriverBase
  {
    /// <summary>
    /// Keyed by type ID. The IDs used in RegisterMjpegType and RegisterH264Type must match these
    /// keys, or the dictionary lookup throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Guid, string> DeviceNames;

    static ProxisCctvDriver()
    {
      DeviceNames = new Dictionary<Guid, string>();
      DeviceNames.Add(new Guid("A3CE5560-5C7E-4BC4-B5D1-F1AADF5DEC35"), "PX-IP series");
            DeviceNames.Add(new Guid("B1BCFC4B-00F7-4ACE-9E9B-ED8F299558F7"), "PX-PT series");

      foreach (var item in DeviceNames.Keys)
      {
        StreamHelpers.DeviceRegistry2.Register(item, DeviceNames[item]);
      }
    }

    public Guid Id
    {
      get
      {
        // A new Guid is built on each call, but always from the same text, so every call returns
        // an equal value.
        return new Guid("A734DF74-8D8F-45DA-95C6-C129C806EF78");
      }
    }

    public string Name
    {
      get
      {
        return "PROXISCCTV";
      }
    }

    public string Manufacturer
    {
      get
      {
        return String.Empty;
      }
    }

    public void Initialize(DeviceEvents.DeviceHost host)
    {
      RegisterMjpegType(host);
      RegisterH264Type(host);
    }

    private static void RegisterMjpegType(DeviceEvents.DeviceHost host)
    {
      #region Тип камеры MJPEG

      var deviceTypeId = new Guid("A3CE5560-5C7E-4BC4-B5D1-F1AADF5DEC35");

      ChannelRegistrar.RegisterDevice
      (
        host, //Тип камеры - выходной параметр
        deviceTypeId, //ID типа камеры
        "PROXISCCTV",
        DeviceNames[deviceTypeId] //Описание
      );

      #endregion Тип камеры MJPEG
    }

    private static void RegisterH264Type(DeviceEvents.DeviceHost host)
    {
      #region Тип камеры H264

      var deviceTypeId = new Guid("B1BCFC4B-00F7-4ACE-9E9B-ED8F299558F7");

      DeviceRegistration.RegisterGenericDevice
      (
        host, //Тип камеры - выходной параметр
        deviceTypeId, //ID типа камеры
        "PROXISCCTV",
        DeviceNames[deviceTypeId] //Описание
      );

      #endregion Тип камеры H264
    }
  }
}
