	/// <summary>
	/// Callback signature that receives the unique device name of a removed device.
	/// </summary>
	public delegate void DeviceRemovedHandler(string UDN);
