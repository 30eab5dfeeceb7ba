using System;
using System.Globalization;
using System.Net;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The members the external commands ("exportarchive", ExportArchiveProcessor) call on the raw processors' base:
	/// the request's channel, its user and its query values.
	/// </summary>
	public abstract partial class RawRequestProcessor
	{
		/// <summary>The channel the query names ("channelid"), once ReadRequestedChannel has read it.</summary>
		protected Guid ChannelId { get; private set; }

		/// <summary>The request's user (CurrentUser).</summary>
		protected User User
		{
			get { return CurrentUser; }
		}

		/// <summary>
		/// Reads the request's channel: its id from the query ("channelid", Guid.Empty without one) and its
		/// configuration (SecChannel; null when the configuration has no such channel).
		/// </summary>
		protected void ReadRequestedChannel()
		{
			ChannelId = GetRequestedChannelId();
			var config = ChannelsConfigReader == null ? null : ChannelsConfigReader.FindChannelConfig(ChannelId);
			SecChannel = config == null ? null : config.ChDef;
		}

		/// <summary>
		/// A time of the query in the HTTP API's format (dd.MM.yyyy H:mm:ss, UTC); a missing or bad one is answered
		/// 400 with the reason and false is returned, so that the caller only stops.
		/// </summary>
		protected bool TryGetTimeParameter(string name, out DateTime value)
		{
			value = DateTime.MinValue;
			string rawValue;
			if (!RequestParameters.TryGetValue(name, out rawValue))
			{
				SendResponse(HttpStatusCode.BadRequest, "Parameter \"" + name + "\" should be determined in URL query");
				return false;
			}
			if (!TryParseShortDateTimeString(rawValue, out value))
			{
				SendResponse(HttpStatusCode.BadRequest, "Parsing \"" + name + "\" parameter has failed");
				return false;
			}
			return true;
		}

		/// <summary>A value of the query as the type of its default; the default when the query has none.</summary>
		protected T GetQueryValue<T>(string name, T defaultValue)
		{
			string rawValue;
			if (!RequestParameters.TryGetValue(name, out rawValue))
				return defaultValue;
			return (T)Convert.ChangeType(rawValue, typeof(T), CultureInfo.InvariantCulture);
		}
	}
}
