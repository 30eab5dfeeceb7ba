namespace CommonTools.RegistryKey
{
	public enum RegistryKeyLocation
	{
		/// <summary>
		/// Default, or a choice between the HKCU and HKLM registry hives.
		/// </summary>
		Default,
		Hkcu,
		Hklm,
		/// <summary>
		/// The installed programs' uninstall entries (Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall).
		/// </summary>
		UninstallKey,
		/// <summary>The product's own information key (the brand's key under the machine's software key).</summary>
		Info
	}
}
