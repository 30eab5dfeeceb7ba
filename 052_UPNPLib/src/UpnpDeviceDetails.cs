/*
 * Holds descriptive data for one UPnP device, layered on the UpnpDeviceInfo base class. The
 * internal constructor copies a raw COM device's document URL and descriptive properties into base
 * members. A separate set of adapter and connection strings and flags is exposed only through
 * plain properties, which callers fill themselves. The public parameterless constructor leaves
 * every member at its default.
 */
using System;
using UPNPLib;

	public class UpnpDeviceDetails : UpnpDeviceInfo {
    private UPnPDevice device;
    /// <summary>
    /// None of these adapter fields is set by the COM constructor, so each stays null or false
    /// until its setter runs.
    /// </summary>
    private string adaptreName;
    private string adapterSpeed;
		private bool hasChild;
		private bool isAdapter;
		private string activeConnections;
		private string activeDeviceName;
		private string activeInterfaceName;
		private string adapterIdString;
		private string adapterMac;
		private string default4Gateways;
		private string default6Gateways;
		private string deviceCapabilitiesString;
		private string deviceExtension;
		private string deviceInternalString;

    public UpnpDeviceDetails() { }

      /// <summary>
      /// Wraps a raw COM device; the finder callback calls this for each device it forwards.
      /// Copying stops at the first read that throws. Members already copied keep their values and
      /// the rest stay at their defaults. The exception goes to the logger and is not rethrown.
      /// </summary>
      internal UpnpDeviceDetails(UPnPDevice rawDevice) {
      try {
        // The explicit cast queries the COM object for the document-access interface. If that
        // interface is unsupported, this first step throws, so nothing at all is copied.
        this.mLocation = ((IUPnPDeviceDocumentAccess)rawDevice).GetDocumentURL();
        this.mPresentationURL = rawDevice.PresentationURL;
        this.Description = rawDevice.Description;
        this.mFriendlyName = rawDevice.FriendlyName;
        this.mHasChildren = rawDevice.HasChildren;
        this.mIsRootDevice = rawDevice.IsRootDevice;
        this.mManufacturerName = rawDevice.ManufacturerName;
        this.mManufacturerURL = rawDevice.ManufacturerURL;
        this.ModelName = rawDevice.ModelName;
        this.mModelNumber = rawDevice.ModelNumber;
        this.mModelURL = rawDevice.ModelURL;
        this.SerialNumber = rawDevice.SerialNumber;
        this.Type = rawDevice.Type;
        this.mUniqueDeviceName = rawDevice.UniqueDeviceName;
      } catch(Exception ex) {
        Logger.Exception(ex, "Исключении в конструкторе UpnpDevice в BrirarelUpnpLib");
      }
    }

    public string AdaptreName {
      get { return adaptreName; }
      set { adaptreName = value; }
    }

    public string AdapterSpeed {
      get { return adapterSpeed; }
      set { adapterSpeed = value; }
    }

    public bool HasChild {
      get { return hasChild; }
      set { hasChild = value; }
    }

    public bool IsAdapter {
      get { return isAdapter; }
      set { isAdapter = value; }
    }

    public string ActiveConnections {
      get { return activeConnections; }
      set { activeConnections = value; }
    }

    public string ActiveDeviceName {
      get { return activeDeviceName; }
      set { activeDeviceName = value; }
    }

    public string ActiveInterfaceName {
      get { return activeInterfaceName; }
      set { activeInterfaceName = value; }
    }

    public string AdapterIdString {
      get { return adapterIdString; }
      set { adapterIdString = value; }
    }

    public string AdapterMac {
      get { return adapterMac; }
      set { adapterMac = value; }
    }

    public string Default4Gateways {
      get { return default4Gateways; }
      set { default4Gateways = value; }
    }

    public string Default6Gateways {
      get { return default6Gateways; }
      set { default6Gateways = value; }
    }

    public string DeviceCapabilitiesString {
      get { return deviceCapabilitiesString; }
      set { deviceCapabilitiesString = value; }
    }

    public string DeviceExtension {
      get { return deviceExtension; }
      set { deviceExtension = value; }
    }

    public string DeviceInternalString {
      get { return deviceInternalString; }
      set { deviceInternalString = value; }
    }
  }
