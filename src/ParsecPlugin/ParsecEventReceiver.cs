/*
 * Runs a background loop for one domain: it opens a session, polls it for events every ten
 * seconds, and raises EventReceived for each message. Start records the domain name, cancels any
 * earlier loop and launches a new one on the thread pool; Dispose cancels the current loop. Any
 * failure is logged and closes the session, and after five seconds a new session is opened, until
 * cancellation is requested.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using ParsecPlugin.Parsec;
using ParsecPlugin.Settings.GeneralSettings;
using Newtonsoft.Json;
using Gardalor;

namespace ParsecPlugin
{
    class ParsecEventReceiver : IDisposable
    {
        private CancellationTokenSource _cancellationTokenSource;
        private string _domainName;

        public event Action<EventMessage> EventReceived;

        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }

        public string DomainName
        {
            get { return _domainName; }
            private set { _domainName = value; }
        }

        public void Start(ParsecIntegrationClient connector, DomainConnectionSettings settings)
        {
            DomainName = settings.DomainName;

            // Cancelling first stops the loop from an earlier Start before its token source is
            // disposed and replaced.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            var token = _cancellationTokenSource.Token;
            // The task is not kept, so Start returns at once and the loop reports only through the
            // log and EventReceived.
            Task.Run(() => ReceiveEventsAsync(connector, settings, token));
        }

        private async Task ReceiveEventsAsync(ParsecIntegrationClient connector, DomainConnectionSettings settings, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    ParsecLogger.LogInfo($"Start receiving events from the domain {settings.DomainName}.");

                    using (var session = await connector.OpenSession(settings))
                    {
                        await PollEventsAsync(session, token);
                    }
                }
                catch (Exception ex)
                {
                    ParsecLogger.LogException(ex, $"The error occured while events receiving from the domain {settings.DomainName}.");
                    // This delay does not take the token, so a cancellation during the pause takes
                    // effect only after the five seconds.
                    await Task.Delay(5000);
                }
            }

            ParsecLogger.LogInfo($"Events receiving from the domain {settings.DomainName} was stopped correct.");
        }

        private async Task PollEventsAsync(DomainSessionManager session, CancellationToken token)
        {
            // This starts at zero for each new session, so after a reconnect the request begins
            // again from index 0.
            int lastIndex = 0;

            while (!token.IsCancellationRequested)
            {
                var events = await session.GetEventsResolvedAsync(lastIndex);

                foreach (var message in events)
                {
                    // An exception thrown by a handler escapes to ReceiveEventsAsync, which logs
                    // it and reconnects from index 0.
                    EventReceived?.Invoke(message);
                    // This keeps the highest index seen, not the last one, so out-of-order
                    // messages cannot move it back; for example, indexes 7 then 5 leave 7.
                    lastIndex = message.Index > lastIndex ? message.Index : lastIndex;
                }

                // This wait also ignores the token, so stopping can lag by up to ten seconds.
                await Task.Delay(10000);
            }
        }
    }
}
