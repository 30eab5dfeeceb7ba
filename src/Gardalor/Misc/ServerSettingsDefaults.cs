using System;
using System.Security.Cryptography;

namespace Gardalor.Misc
{
	/// <summary>
	/// What a server's new settings start with; its security part makes the server's secret key.
	/// </summary>
	public class ServerSettingsDefaults
	{
		private static readonly ServerSettingsDefaults Instance = new ServerSettingsDefaults();

		private readonly SecurityDefaults _securityDefaults = new SecurityDefaults();

		public static ServerSettingsDefaults GetInstance()
		{
			return Instance;
		}

		public SecurityDefaults GetSecurityDefaults()
		{
			return _securityDefaults;
		}
	}

	public class SecurityDefaults
	{
		/// <summary>A new random 256-bit secret key, as Base64 text.</summary>
		public string BuildNewSecretKeyParam()
		{
			var key = new byte[32];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(key);
			}
			return Convert.ToBase64String(key);
		}
	}
}
