/*
 * Tracks whether the call on a connection has been accepted and turns call-state notifications
 * into CallStarted and CallEnded events. The accepted flag lives in a static dictionary keyed by
 * the connection Id, so every instance for the same Id shares it. Accept sets the flag, Reject and
 * SendPortCommand clear it, and Dispose removes the entry. HandleStateNotification reads the flag
 * to decide whether an Active state ends the call.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Network.ServiceModel.Discovery;

namespace MideDor
{
	public class CallStateMonitor : IDisposable
	{
		private static readonly ConcurrentDictionary<Guid, bool> _acceptedByConnection = new ConcurrentDictionary<Guid, bool>();
		private readonly ConnectionParameters _conParams;
		private readonly CgiWebClient _responseReader;

		public event EventHandler CallStarted;

		public event EventHandler CallEnded;

		private bool IsAccepted
		{
			get
			{
				bool accepted;
				// A missing key leaves accepted false, so the call reads as not accepted.
				if (!_acceptedByConnection.TryGetValue(_conParams.Id, out accepted))
				{
					Logger.Warning("Не найден ключ в словаре  GuidToAcceptedByLtvGorizontMap");
				}
				return accepted;
			}
		}

		private readonly Regex _callStateRegex = new Regex("UtcTime=\"\\S*\"\\s*PropertyOperation=\"Changed\"(.*?)Name=\"CallState\"\\s*Value=\"(?<callState>(\\w*))\"", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

		public CallStateMonitor(ConnectionParameters conParams)
		{
			_conParams = conParams;
			_responseReader = new CgiWebClient(false);
			// Creating a monitor resets the shared flag for this Id, even if another instance had
			// already accepted.
			SetAccepted(false);
		}

		public void SendPortCommand()
		{
			// Sends a fixed port command through this monitor's own CgiWebClient, then clears the
			// accepted flag.
			var request = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/axis-cgi/io/port.cgi?action=6:/5000%5C"));
			_responseReader.DownloadString(request, null);

			SetAccepted(false);
		}

		public void HandleStateNotification(string b)
		{
			// Without a match the group value is empty, so neither branch runs and no event fires.
			var callState = _callStateRegex.Match(b).Groups["callState"].Value;
			if (StringMatcher.EqualsIgnoreCase(callState, "Calling"))
			{
				StartCall();
			}
			else if (StringMatcher.EqualsIgnoreCase(callState, "Idle") || StringMatcher.EqualsIgnoreCase(callState, "Active") && !IsAccepted)
			{
				// Because && binds tighter than ||, Idle always ends the call, while Active ends
				// it only when not accepted.
				EndCall();
			}
		}

		private void StartCall()
		{
			OnEstablishOutputChennelRequested();
		}

		private void EndCall()
		{
			OnShutDownOutputChennelRequested();
		}

		private void OnEstablishOutputChennelRequested()
		{
			var eventHandler = CallStarted;
			eventHandler?.Invoke(this, new EventArgs());
		}

		private void OnShutDownOutputChennelRequested()
		{
			var eventHandler = CallEnded;
			eventHandler?.Invoke(this, new EventArgs());
		}

		private void SetAccepted(bool accepted)
		{
			// Overwrites any existing value, so repeated calls keep a single entry per Id.
			_acceptedByConnection.AddOrUpdate(_conParams.Id, accepted, (id, oldValue) => accepted);
		}

		private void RemoveAccepted()
		{
			bool accepted;
			_acceptedByConnection.TryRemove(_conParams.Id, out accepted);
		}

		public void Accept()
		{
			SetAccepted(true);
		}

		public void Reject()
		{
			SetAccepted(false);
		}

		public void Dispose()
		{
			// After removal, IsAccepted logs a warning and reports false for this Id until another
			// monitor sets it again.
			RemoveAccepted();
		}
	}
}
