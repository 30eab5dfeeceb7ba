/*
 * Handles a ProxyServerStreamedRequest without streaming a reply: it deserializes the wrapped
 * ServerRequest, marks it non-proxy, points it at its redirect URLs and reverses the bytes of its
 * id, then opens a ProxyServerConnection for it and disposes it at once. Any error is written with
 * its message and rethrown.
 */
using System;
using CommonTools.DataQueue;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.RequestProcessors
{
	internal class ProxyServerCommandProcessor : RequestProcessor<ProxyServerStreamedRequest>
	{
		public override string ToString()
		{
			return "ProxyServerCommandProcessor";
		}

		protected override void ProcessRequestInternal(ProxyServerStreamedRequest request)
		{
			try
			{
				var subReq = RequestCloner.Deserialize<ServerRequest>(request.SubRequest);
				subReq.IsProxy = false;
				subReq.SetServerUrls(subReq.ProxyRedirectUrls);
				// Reversing the 16 bytes from ToByteArray gives a different id; doing it twice
				// restores the first one.
				subReq.SetId(
					new Guid(subReq.Id.ToByteArray().Reverse().ToArray()));
				(subReq as SubscribeEventsRequest)?.ReverseInfoChannelIdAndLastSentRequestId();

				// Only construction and disposal of the connection happen here; the empty body
				// does nothing further.
				using (new ProxyServerConnection(subReq))
				{
				}
			}
			catch (Exception ex)
			{
				ErrorReporter.WriteError("dsfgfdfdffdfidfoidflkdflfdl: " + ex.Message);
				throw;
			}
		}
	}
}
