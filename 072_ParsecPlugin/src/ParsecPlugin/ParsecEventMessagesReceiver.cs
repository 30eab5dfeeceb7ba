using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using ParsecPlugin.Parsec;
using ParsecPlugin.Settings.GeneralSettings;

namespace ParsecPlugin
{
    /// <summary>The Parsec host (address and port of its integration service) the receivers connect to.</summary>
    internal class ParsecHostConfiguration
    {
        public ParsecHostConfiguration(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; }

        public int Port { get; }
    }

    internal delegate void ReceiversContextDisposedHandler(ParsecEventMessagesReceiversContext sender,
        IList<ParsecEventMessagesReceiver> receivers);

    /// <summary>
    /// Receives one domain's events (written from ParsecEventMessagesReceiversManager's and its context's calls, on the
    /// steps of ParsecEventReceiver, whose connector and session types are obfuscated): a session opened on the
    /// integration service polls the events resolved since the last index, each raised as MessageReceived; a failure
    /// closes the session and opens a new one. Configure starts (or restarts) the loop, Dispose ends it.
    /// </summary>
    internal class ParsecEventMessagesReceiver : IDisposable
    {
        private CancellationTokenSource _cancellationTokenSource;

        public event Action<EventMessage> MessageReceived;

        public string DomainName { get; private set; }

        public void Configure(ParsecHostConfiguration hostConfiguration, DomainConnectionSettings settings)
        {
            DomainName = settings.DomainName;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;
            Task.Run(() => ReceiveEventsAsync(hostConfiguration, settings, token));
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
        }

        private async Task ReceiveEventsAsync(ParsecHostConfiguration host, DomainConnectionSettings settings,
            CancellationToken token)
        {
            var client = new IntegrationServiceSoapClient(host.Address, host.Port);
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (var session = await client.OpenSession(settings))
                    {
                        var lastIndex = 0;
                        while (!token.IsCancellationRequested)
                        {
                            foreach (var message in await session.GetEventsResolvedAsync(lastIndex))
                            {
                                if (token.IsCancellationRequested)
                                    return;
                                MessageReceived?.Invoke(message);
                                lastIndex = Math.Max(lastIndex, message.Index);
                            }
                            await Task.Delay(10000, token);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    ParsecLogger.LogException(ex, $"The error occured while events receiving from the domain {settings.DomainName}.");
                    try { await Task.Delay(5000, token); } catch (OperationCanceledException) { }
                }
            }
        }
    }
}
