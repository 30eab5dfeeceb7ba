/*
 * Finds ONVIF cameras on the network through WS-Discovery and reports each one with AddDevice.
 * StartSearch creates the cancellation source, sends probes for the Device and
 * NetworkVideoTransmitter types, and opens a UDP announcement listener. Probe results and online
 * announcements both go to ProcessMetadata. That method takes the IP, port and path from each
 * listen URI and reads model, brand and hardware from the discovery scopes. It queries the device
 * anonymously over ONVIF only when some of these are missing. StopSearch and Dispose depend on
 * StartSearch having created the token source and the service host.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Xml;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Onvif.Core;
using MideDor.OnvifDeviceManagment;

public class OnvifDeviceFinder : IDeviceFinder, IDisposable
{
  public const string OnvifBrandName = "ONVIF";

  public const string UnknownModelName = "Compatible device";

  /// <summary>
  /// Created in StartSearch and cancelled in StopSearch. Dispose checks whether it is null to tell
  /// whether a search was started.
  /// </summary>
  CancellationTokenSource cts;

  private ServiceHost announcementServiceHost;

  public override string SearcherName
  {
    get
    {
      return "OnvifDeviceFinder";
    }
  }

  #region Onvif device

  /// <summary>
  /// Cuts at the last '/' of the escaped text and unescapes only the part after it, so an escaped
  /// scope like "model/My%20Cam" yields "My Cam".
  /// </summary>
  private string GetNameFromAbsoluteURI(string absoluteURI)
  {
    return System.Uri.UnescapeDataString(absoluteURI.Substring(absoluteURI.LastIndexOf('/') + 1));
  }

  /// <summary>
  /// Asks the device for its scope list through an anonymous ONVIF device client. On failure it
  /// logs the error and returns null, which ProcessMetadata checks before using the result.
  /// </summary>
  private IEnumerable<Scope> GetDeviceScopes(string ipAdress, int onvifPort, string onvifPath)
  {
    DeviceEndpoints param = new DeviceEndpoints(ipAdress, onvifPort)
      {OnvifMediaPath = onvifPath};
    OnvifSecurity secParam =
      new OnvifSecurity(null, SecurityPasswordType.Anonymous);

    OnvifClientFactory devCon =
      new OnvifClientFactory(param, secParam);

    using (DeviceClient client = devCon.CreateDeviceClient())
    {
      try
      {
        IEnumerable<Scope> scopes = client.GetScopes();
        return scopes;
      }
      catch (Exception ex)
      {
        ErrorLogger.WriteException(ex, string.Format("Не удалось получить информацию (Scopes) о камере по ONVIF, адрес: {0}", ipAdress));
      }
    }
    return null;
  }

  /// <summary>
  /// Reads the manufacturer and model through an anonymous ONVIF call. It returns false with
  /// devInfo left null when the call throws or the manufacturer is empty, and true with a filled
  /// DeviceInformation otherwise.
  /// </summary>
  private bool GetDeviceInformation(string ipAdress, int onvifPort, string onvifPath, out DeviceInformation devInfo)
  {
    DeviceEndpoints param = new DeviceEndpoints(ipAdress, onvifPort)
      {OnvifMediaPath = onvifPath};
    OnvifSecurity secParam =
      new OnvifSecurity(null, SecurityPasswordType.Anonymous);

    OnvifClientFactory devCon =
      new OnvifClientFactory(param, secParam);

    devInfo = null;

    using (DeviceClient client = devCon.CreateDeviceClient())
    {
      try
      {
        string model, firmwareVersion, serialNumber, hardwareId;
        string manufacturer = client.GetDeviceInformation(out model, out firmwareVersion, out serialNumber, out hardwareId);
        if (string.IsNullOrEmpty(manufacturer))
        { return false;}
        devInfo = new DeviceInformation() { BrandName = manufacturer, ModelName = model, IpAddress = ipAdress, SupportsOnvif = true};
        return true;
      }
      catch (Exception ex)
      {
        ErrorLogger.WriteException(ex, string.Format("Не удалось получить информацию (DeviceInformation) о камере по ONVIF, адрес: {0}", ipAdress));
      }
    }
    return false;
  }

  private void ProcessMetadata(EndpointDiscoveryMetadata metadata)
  {
    // One try block covers the whole loop, so an exception on one listen URI is logged and the
    // remaining URIs of this metadata are skipped.
    try
    {
      foreach (Uri lUri in metadata.ListenUris)
      {
        var ip = NetworkAddressHelper.GetIpAddress(lUri.AbsoluteUri);
        if (string.IsNullOrEmpty(ip))
        { continue; }

        var tempP = NetworkAddressHelper.GetOnvifPort(lUri.AbsoluteUri);

        // Stays 0 when the URI has no port or the port does not parse, because TryParse writes 0
        // on failure. A zero port is not added to the device later.
        int onvifPort = 0;
        if (!string.IsNullOrEmpty(tempP))
        {
          int.TryParse(tempP, out onvifPort);
        }
        // The standard device service path is stored as null, so only a non-default path is passed
        // on as OnvifMediaPath.
        var onvifPath = string.CompareOrdinal(lUri.AbsolutePath, "/onvif/device_service") == 0
                          ? null
                          : lUri.AbsolutePath;
        string model = null, brand = null, hardware = null;
        foreach (Uri lScopeUri in metadata.Scopes)
        {
          // The checks run in the order model, name, hardware, and each scope matches at most one
          // branch. A later scope of the same kind overwrites an earlier one. For example, a scope
          // ending in name/Front%20Door sets brand to Front Door.
          if (lScopeUri.AbsoluteUri.IndexOf("model/", StringComparison.InvariantCultureIgnoreCase) != -1)
          {
            model = GetNameFromAbsoluteURI(lScopeUri.AbsoluteUri);
          }
          else if (lScopeUri.AbsoluteUri.IndexOf("name/", StringComparison.InvariantCultureIgnoreCase) != -1)
          {
            brand = GetNameFromAbsoluteURI(lScopeUri.AbsoluteUri);
          }
          else if (lScopeUri.AbsoluteUri.IndexOf("hardware/", StringComparison.InvariantCultureIgnoreCase) != -1)
          {
            hardware = GetNameFromAbsoluteURI(lScopeUri.AbsoluteUri);
          }
        }
        
        // Если нет информации о Brand и Model можно еще раз попытаться получить информацию по Onvif, но с заранее известнымими данными
        if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(brand))
        {
          DeviceInformation infoByOnvif;
          // A successful ONVIF answer replaces both model and brand, even if one of them already
          // came from the scopes.
          bool _GetDeviceInformation = GetDeviceInformation(ip, onvifPort, onvifPath, out infoByOnvif);
          if (_GetDeviceInformation)
          {
            model = infoByOnvif.ModelName;
            brand = infoByOnvif.BrandName;
          }
        }

        // The device's own scopes are fetched only when neither model nor hardware is known. In
        // that case a hardware scope becomes the model and a name scope becomes the brand.
        if (string.IsNullOrEmpty(model) && string.IsNullOrEmpty(hardware))
        {
          IEnumerable<Scope> scopes = GetDeviceScopes(ip, onvifPort, onvifPath);
          if (scopes != null)
          {
            foreach (Scope scope in scopes)
            {
              if (scope.ScopeItem.IndexOf("hardware/", StringComparison.InvariantCultureIgnoreCase) != -1)
              {
                model = GetNameFromAbsoluteURI(scope.ScopeItem);
              }
              else if (scope.ScopeItem.IndexOf("name/", StringComparison.InvariantCultureIgnoreCase) != -1)
              {
                brand = GetNameFromAbsoluteURI(scope.ScopeItem);
              }
            }
          }
        }

        // Final fallbacks are hardware or UnknownModelName for the model and OnvifBrandName for
        // the brand, so every reported device has both values.
        if (string.IsNullOrEmpty(model))
        {
          model = !string.IsNullOrEmpty(hardware) ? hardware : UnknownModelName;
        }

        if (string.IsNullOrEmpty(brand))
        {
          brand = OnvifBrandName;
        }

        var deviceInformation = new DeviceInformation
          {
            BrandName = brand,
            ModelName = model,
            IpAddress = ip,
            SupportsOnvif = true
          };

        // Port and path are attached only when they were found, so a zero port or the default path
        // adds nothing.
        if (onvifPort > 0)
        {
          deviceInformation.AddPort(onvifPort, 80, "OnvifPort");
        }
        if(!string.IsNullOrEmpty(onvifPath))
        {
          deviceInformation.AdditionalParameters.Add("OnvifMediaPath", onvifPath);
        }
        AddDevice(deviceInformation);
      }
    }
    catch(Exception ex)
    {
      ErrorLogger.WriteException(ex, "Ошибка при парсинга данных при поиске ONVIF");
    }
  }

  private void DiscoverOnvifDevice(XmlQualifiedName type)
  {
    DiscoveryProbe lSearcher = new DiscoveryProbe(type);
    lSearcher.DiscoverNewOnvifDevices += SearcherDiscoverNewOnvifDevices;
    // The token lets StopSearch cancel the probe. Found devices arrive through the
    // DiscoverNewOnvifDevices event.
    lSearcher.Discover(cts.Token);
  }

  #endregion

  #region DeviceFinder

  public override void StartSearch()
  {
    cts = new CancellationTokenSource();

    DiscoverOnvifDevice(new XmlQualifiedName("Device", "http://www.onvif.org/ver10/device/wsdl"));
    DiscoverOnvifDevice(new XmlQualifiedName("NetworkVideoTransmitter", "http://www.onvif.org/ver10/network/wsdl"));

    AnnouncementService announcementService = new AnnouncementService();
    announcementService.OnlineAnnouncementReceived += AnnouncementServiceOnlineAnnouncementReceived;
    announcementServiceHost = new ServiceHost(announcementService);

    // Listens for WS-Discovery April 2005 announcements over UDP. The extra binding element is
    // inserted first only when the endpoint's binding is a CustomBinding.
    UdpAnnouncementEndpoint announcementEndpoint = new UdpAnnouncementEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
    CustomBinding binding = announcementEndpoint.Binding as CustomBinding;
    if (binding != null)
    {
      binding.Elements.Insert(0, new DiscoveryBindingElement(true));
    }
    announcementServiceHost.AddServiceEndpoint(announcementEndpoint);

    announcementServiceHost.Open();
  }

  public override void StopSearch()
  {
    // Fails with a null reference if StartSearch never ran, because both cts and the host are
    // created there.
    cts.Cancel();
    announcementServiceHost.Close();
  }

  #endregion

  #region EventHandlers

  private void SearcherDiscoverNewOnvifDevices(object sender, FindProgressChangedEventArgs e)
  {
    ProcessMetadata(e.EndpointDiscoveryMetadata);
  }

  private void AnnouncementServiceOnlineAnnouncementReceived(object sender, AnnouncementEventArgs e)
  {
    // device is announcing it's presence
    ProcessMetadata(e.EndpointDiscoveryMetadata);
  }

  #endregion

  public void Dispose()
  {
    if (cts != null)
    {
      // Skips StopSearch when StartSearch never ran, since cts would be null.
      StopSearch();
    }
  }
}
