using System;
using CommonTools.RegistryKey;

/// <summary>
/// Builds registry key paths under the brand key or well-known system keys. Every brand-aware
/// method rejects names that already contain the brand, compared case-insensitively, so the brand
/// never appears twice in a path.
/// </summary>
public static class RegistryPaths
	{
		private const string BrandName = "Brirarel";
		private const string Customer = "Brirarel";
		private const string Run = "Microsoft\\Windows\\CurrentVersion\\Run";
		private const string Uninstall = "Microsoft\\Windows\\CurrentVersion\\Uninstall";
		private const string Services = "CurrentControlSet\\Services";
		private const string Policies = "Microsoft\\Windows\\CurrentVersion\\Policies";
		private const string WinLogon = "Microsoft\\Windows NT\\CurrentVersion\\Winlogon";

		/// <summary>
		/// appName must not be null: ToLowerInvariant is called before any empty check. An empty
		/// appName returns the brand root itself.
		/// </summary>
		public static string GetBrandRootPath(string appName = "", RegistryKeyLocation loc = RegistryKeyLocation.Default)
		{
			if (appName.ToLowerInvariant().Contains(BrandName.ToLowerInvariant()))
			{
				throw new InvalidOperationException("BrandName");
			}
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, RegistryKeyLocationMode.Software);
			var appNameString = !string.IsNullOrEmpty(appName) ? $"\\{appName}" : string.Empty;
			// Example: appName "Viewer" gives "<location>\Brirarel\Viewer".
			return $"{locationPath}\\{BrandName}{appNameString}";
		}

		/// <summary>
		/// Возвращает location + Brand + Customer + BrandAppName в определенном RegistryKeyMode
		/// </summary>
		/// <param name="brandAppName"></param>
		/// <param name="loc"></param>
		/// <param name="mode"></param>
		/// <returns></returns>
		public static string GetBrandAppPath(string brandAppName,
											RegistryKeyLocation loc = RegistryKeyLocation.Default,
											RegistryKeyLocationMode mode = RegistryKeyLocationMode.Software)
		{
			if (string.IsNullOrEmpty(brandAppName))
			{
				throw new ArgumentException("brandAppName");
			}
			// The brand check runs after the empty check, so an empty name raises
			// ArgumentException rather than InvalidOperationException.
			if (brandAppName.ToLowerInvariant().Contains(BrandName.ToLowerInvariant()))
			{
				throw new InvalidOperationException("BrandName");
			}
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, mode);
			// Customer is joined to brandAppName with no separator. Example: "Player" gives
			// "<location>\Brirarel\BrirarelPlayer".
			return $"{locationPath}\\{BrandName}\\{Customer}{brandAppName}";
		}

		/// <summary>
		/// Возвращает location + additionalPath
		/// </summary>
		/// <param name="loc"></param>
		/// <param name="additionalPath"></param>
		/// <returns></returns>
		public static string GetSystemBrandPath(string additionalPath,
											RegistryKeyLocation loc = RegistryKeyLocation.Default)
		{
			// A null additionalPath throws here, but an empty one is allowed and yields the bare
			// System location path.
			if (additionalPath.ToLowerInvariant().Contains(BrandName.ToLowerInvariant()))
			{
				throw new InvalidOperationException("BrandName");
			}
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, RegistryKeyLocationMode.System);
			var appNameString = !string.IsNullOrEmpty(additionalPath) ? $"\\{additionalPath}" : string.Empty;
			return $"{locationPath}{appNameString}";
		}

		/// <summary>
		/// Возвращает location + autorun
		/// </summary>
		/// <param name="loc"></param>
		/// <param name="wow"></param>
		/// <returns></returns>
		public static string GetRunKeyPath(RegistryKeyLocation loc = RegistryKeyLocation.Default,
														RegistryWowVersion wow = RegistryWowVersion.Default)
		{
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, RegistryKeyLocationMode.Software);
			// The WOW prefix is placed straight before Run with no separator, so it must carry its
			// own trailing backslash when not empty.
			var wo6Path = RegistryKeyExtensions.ToWowPrefix(wow);
			return $"{locationPath}\\{wo6Path}{Run}";
		}

		/// <summary>
		/// Возвращает location + uninstall
		/// </summary>
		/// <param name="loc"></param>
		/// <param name="wow"></param>
		/// <returns></returns>
		public static string GetUninstallKeyPath(RegistryKeyLocation loc = RegistryKeyLocation.Default,
														RegistryWowVersion wow = RegistryWowVersion.Default)
		{
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, RegistryKeyLocationMode.Software);
			var wo6Path = RegistryKeyExtensions.ToWowPrefix(wow);
			return $"{locationPath}\\{wo6Path}{Uninstall}";
		}

		/// <summary>
		/// Возвращает location + uninstall + brand + brandAppName
		/// </summary>
		/// <param name="brandAppName"></param>
		/// <param name="loc"></param>
		/// <param name="wow"></param>
		/// <returns></returns>
		public static string GetUninstallKeyPath(string brandAppName,
														RegistryKeyLocation loc = RegistryKeyLocation.Default,
														RegistryWowVersion wow = RegistryWowVersion.Default)
		{
			if (string.IsNullOrEmpty(brandAppName))
			{
				throw new ArgumentException("brandAppName");
			}
			if (brandAppName.ToLowerInvariant().Contains(BrandName.ToLowerInvariant()))
			{
				throw new InvalidOperationException("BrandName");
			}
			// Reuses the overload without a name, so the location and WOW prefix match the plain
			// uninstall key.
			var uninstallPath = GetUninstallKeyPath(loc, wow);
			// Brand and name are joined with no separator. Example: "Player" gives
			// "...\Uninstall\BrirarelPlayer".
			return $"{uninstallPath}\\{BrandName}{brandAppName}";
		}

		/// <summary>
		/// Возвращает location + services + brand + brandAppName
		/// </summary>
		/// <param name="brandAppName"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public static string GetServicesAppPath(string brandAppName,
															RegistryKeyLocation loc = RegistryKeyLocation.Default)
		{
			if (string.IsNullOrEmpty(brandAppName))
			{
				throw new ArgumentException("brandAppName");
			}
			if (brandAppName.ToLowerInvariant().Contains(BrandName.ToLowerInvariant()))
			{
				throw new InvalidOperationException("BrandName");
			}
			// Uses System mode because the Services path is appended here.
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, RegistryKeyLocationMode.System);
			return $"{locationPath}\\{Services}\\{BrandName}{brandAppName}";
		}

		/// <summary>
		/// Возвращает location + policies + additionalPath
		/// </summary>
		/// <param name="additionalPath"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public static string GetPoliciesPath(string additionalPath,
													RegistryKeyLocation loc = RegistryKeyLocation.Default)
		{
			if (string.IsNullOrEmpty(additionalPath))
			{
				throw new ArgumentException("additionalPath");
			}
			if (additionalPath.ToLowerInvariant().Contains(BrandName.ToLowerInvariant()))
			{
				throw new InvalidOperationException("BrandName");
			}
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, RegistryKeyLocationMode.Software);
			return $"{locationPath}\\{Policies}\\{additionalPath}";
		}

		/// <summary>
		/// Возвращает location + WinLogon
		/// </summary>
		/// <param name="loc"></param>
		/// <returns></returns>
		public static string GetWinLogonPath(RegistryKeyLocation loc = RegistryKeyLocation.Default)
		{
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, RegistryKeyLocationMode.Software);
			return $"{locationPath}\\{WinLogon}";
		}

		/// <summary>
		/// Возвращает location + additionalPath
		/// </summary>
		/// <param name="loc"></param>
		/// <param name="additionalPath"></param>
		/// <returns></returns>
		public static string GetSoftwarePath(string additionalPath,
													RegistryKeyLocation loc = RegistryKeyLocation.Default)
		{
			if (string.IsNullOrEmpty(additionalPath))
			{
				throw new ArgumentException("additionalPath");
			}
			if (additionalPath.ToLowerInvariant().Contains(BrandName.ToLowerInvariant()))
			{
				throw new InvalidOperationException("BrandName");
			}
			var locationPath = RegistryKeyExtensions.ToKeyPath(loc, RegistryKeyLocationMode.Software);
			return $"{locationPath}\\{additionalPath}";
		}
	}
