/*
 * Relays a wrapped request to another server and streams back its replies. _Initialize rebuilds
 * the sub-request as the non-streamed processor does, opens the connection and queues the first
 * result; each _PrepareDataForSending fetches one more result into the queue that serves as
 * queueReader. A null fetch sets _finished, which _WorkDone reports to end the stream. _Release
 * also sets _finished, drops the queue and disposes the connection.
 */
using System;
using CommonTools.DataQueue;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.RequestProcessors
{
	internal class ProxyServerStreamedRequestProcessor : StreamedRequestProcessor<ProxyServerStreamedRequest, object>
	{
		private DataQueue<object> _queue;
		private ProxyServerConnection _connection;
		private bool _finished;

		public ProxyServerStreamedRequestProcessor()
		{
			_queue = new DataQueue<object>(512, false, false);
			queueReader = _queue;
		}

		public override string ToString()
		{
			return "ProxyServerStreamedRequestProcessor";
		}

		/// <summary>
		/// Fetched results are passed on as they are, without serialization by the base class.
		/// </summary>
		protected sealed override bool NeedSerializeResponseData => false;

		protected override void _Initialize(ProxyServerStreamedRequest request)
		{
			try
			{
				var subReq = RequestCloner.Deserialize<ServerRequest>(request.SubRequest);
				subReq.IsProxy = false;
				subReq.SetServerUrls(subReq.ProxyRedirectUrls);
				subReq.SetId(
					new Guid(subReq.Id.ToByteArray().Reverse().ToArray()));

				_connection = new ProxyServerConnection(subReq);
				var result = _connection.FetchRequestData();
				if (result == null)
				{
					_finished = true;
				}
				else
				{
					_queue.Enqueue(result);
				}
			}
			catch (Exception ex)
			{
				// A setup error marks the stream finished instead of failing the request, and
				// _connection may then stay null.
				ErrorReporter.WriteError("dfidfoidflkdflfdl: " + ex.Message);
				_finished = true;
			}
		}

		protected override void _PrepareDataForSending(ProxyServerStreamedRequest request)
		{
			var result = _connection.FetchRequestData();
			if (result == null)
			{
				_finished = true;
			}
			else
			{
				_queue.Enqueue(result);
			}
		}

		protected override bool _WorkDone
		{
			get { return _finished; }
		}

		protected override void _Release()
		{
			_finished = true;
			_queue = null;
			// The check covers a failed setup, where no connection was ever created.
			if (_connection != null)
			{
				_connection.Dispose();
				_connection = null;
			}
		}
	}
}
