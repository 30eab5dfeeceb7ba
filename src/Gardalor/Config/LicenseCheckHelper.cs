using System;
using System.Collections.Generic;
using System.Linq;
using GeneralEditorStrings = Localization.Strings.Configurator.GeneralEditor;

namespace Gardalor.Config
{
	/// <summary>
	/// What a server's licence allows against what the configuration asks of it: the counts the server uses, the
	/// channels beyond the licence, the errors a new configuration would raise, and the edition the key grants. A
	/// missing licence (null) allows nothing.
	/// </summary>
	public static class LicenseCheckHelper
	{
		/// <summary>
		/// The counts the server uses in the configuration: its enabled channels, the servers of the system and the
		/// enabled channels reserved on it.
		/// </summary>
		public static LicParams GetUsedLicParams(CommonConfig config, Guid serverId)
		{
			return new LicParams
			{
				MaxCameras = GetServerChannels(config, serverId).Count,
				MaxServers = config.ServersCount,
				MaxReservedChannels = GetReservedChannels(config, serverId).Count
			};
		}

		public static string GetLicLogStr(LicParams licParams)
		{
			licParams = licParams ?? new LicParams();
			return string.Format("MaxCameras: {0}, MaxServers: {1}, MaxReservedChannels: {2}, Edition: {3}",
				licParams.MaxCameras, licParams.MaxServers, licParams.MaxReservedChannels,
				DetermineProductEdition(licParams));
		}

		/// <summary>
		/// True when more enabled channels are reserved on the server than the licence allows.
		/// </summary>
		public static bool ServerHasInterserverReservingLicenseError(CommonConfig config, Guid serverId, int maxReservedChannels)
		{
			return GetReservedChannels(config, serverId).Count > maxReservedChannels;
		}

		/// <summary>
		/// The server's enabled channels beyond the licensed camera count (the later ones in the configuration's
		/// order), each with the reason.
		/// </summary>
		public static Dictionary<Guid, string> GetExcessChannels(LicParams licParams, CommonConfig config, Guid serverId)
		{
			licParams = licParams ?? new LicParams();
			return GetServerChannels(config, serverId)
				.Skip(Math.Max(licParams.MaxCameras, 0))
				.ToDictionary(channel => channel.Id, channel => GeneralEditorStrings.MaxCamerasLicenceError);
		}

		/// <summary>
		/// The licence limits the configuration goes beyond for the server; empty when the licence allows it all.
		/// </summary>
		public static List<string> GetLicErrorsForServer(LicParams licParams, CommonConfig config, Guid serverId)
		{
			licParams = licParams ?? new LicParams();
			var used = GetUsedLicParams(config, serverId);
			var errors = new List<string>();
			if (used.MaxCameras > licParams.MaxCameras)
				errors.Add(GeneralEditorStrings.MaxCamerasLicenceError);
			if (used.MaxServers > licParams.MaxServers)
				errors.Add(GeneralEditorStrings.LicenceServerLimitsError);
			if (used.MaxReservedChannels > licParams.MaxReservedChannels)
				errors.Add(GeneralEditorStrings.MaxReservedChannels);
			return errors;
		}

		/// <summary>
		/// The edition the key grants; None when it names none or one this server does not know.
		/// </summary>
		public static ProductEditions DetermineProductEdition(LicParams licParams)
		{
			if (licParams == null || !Enum.IsDefined(typeof(ProductEditions), licParams.Edition))
				return ProductEditions.None;
			return (ProductEditions)licParams.Edition;
		}

		public static string GetProductEditionString(ProductEditions edition)
		{
			return edition.ToString();
		}

		private static List<SecChannel> GetServerChannels(CommonConfig config, Guid serverId)
		{
			return GetEnabledChannels(config, bindings => bindings.ServerId == serverId);
		}

		private static List<SecChannel> GetReservedChannels(CommonConfig config, Guid serverId)
		{
			return GetEnabledChannels(config, bindings => bindings.ReservedServerId == serverId);
		}

		private static List<SecChannel> GetEnabledChannels(CommonConfig config, Func<ChannelBindings, bool> isBound)
		{
			return config.ChannelsConfig.SecChannels
				.Where(channel => !channel.IsDisabled)
				.Where(channel => config.ChannelsBindings.TryGetValue(channel.Id, out var bindings) && isBound(bindings))
				.ToList();
		}
	}
}
