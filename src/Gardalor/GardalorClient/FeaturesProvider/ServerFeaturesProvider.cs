/*
 * Fetches extended server info for the current credentials on a long-running task. It returns a
 * completed null task when there are no credentials or when the setup throws.
 */
namespace Gardalor.GardalorClient.FeaturesProvider
{
	using System;
	using System.Threading.Tasks;
	using Gardalor.ClientServer;

	public class ServerFeaturesProvider : IService, IServerFeaturesProvider
	{
		public Task<ServerInfoEx> ReceiveServerInfoExAsync()
		{
			try
			{
				var currentCredentials = User.GetCurrentCredentials();
				if (currentCredentials == null)
				{
					return Task.FromResult((ServerInfoEx) null);
				}

				// Exceptions inside the task surface through the task, not through the catch
				// below, and a response of another type becomes null through the as cast.
				return Task<ServerInfoEx>.Factory.StartNew(() =>
				{
					return ClientRequestsProcessor.process_request(new ServerInfoRequest(HostHelper.construct_url_from_ip_and_port(
						currentCredentials.Ip, currentCredentials.Port))) as ServerInfoEx;
				}, TaskCreationOptions.LongRunning);
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Ошибка при получении конфигурации сервера");	
			}

			return Task.FromResult((ServerInfoEx)null);
		}
	}
}
