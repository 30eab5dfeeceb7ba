using UPNPLib;

  /// <summary>
  /// Receives results from the Windows UPnP device finder and forwards each added device, wrapped
  /// as UpnpDeviceDetails, to the handler given at construction.
  /// </summary>
  internal class UpnpDeviceFinderCallback : IUPnPDeviceFinderCallback {
    private readonly DeviceFoundHandler mAction;

    public UpnpDeviceFinderCallback(DeviceFoundHandler a) {
      mAction = a;
    }

		public void DeviceAdded(int lFindData, UPnPDevice device) {
      // Devices whose friendly name is exactly "GalsaVel" are dropped here and never reach
      // the handler; every other device is forwarded.
      if (device.FriendlyName != "GalsaVel") mAction.Invoke(new UpnpDeviceDetails(device));
    }

		public void SearchComplete(int lFindData) {
		}

		public void DeviceRemoved(int lFindData, string bstrUDN) {
		}
  }

  public class UpnpDiscovery : DiscoveryServiceBase {
    private DeviceFoundHandler mDeviceFoundCallback;
		private readonly UPnPDeviceFinder deviceFinder;
    private int mHandle;
    private bool mSearching;
    private const string SearchString = "upnp:rootdevice";

    public UpnpDiscovery() {
      deviceFinder = new UPnPDeviceFinder();
    }

    public void Search() {
      // A search still running is cancelled before mHandle is replaced, so Shutdown cancels the
      // only one left.
      if (mSearching) deviceFinder.CancelAsyncFind(mHandle);
      mHandle = deviceFinder.CreateAsyncFind(SearchString,0, new UpnpDeviceFinderCallback(OnDeviceFound));
      deviceFinder.StartAsyncFind(mHandle);
      mSearching = true;
    }

    public void Shutdown() {
			// If Search was never called, mHandle is still zero when it is passed to
			// CancelAsyncFind.
			deviceFinder.CancelAsyncFind(mHandle);
			mSearching = false;
    }

		private void OnDeviceFound(UpnpDeviceInfo a) {
			// A device found while no handler is set is discarded, not queued.
			if (mDeviceFoundCallback != null) mDeviceFoundCallback.Invoke(a);
		}

		public DeviceFoundHandler DeviceFoundCallback {
			get { return mDeviceFoundCallback; }
			set { mDeviceFoundCallback = value; }
		}
	}
