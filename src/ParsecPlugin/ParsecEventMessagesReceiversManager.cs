/*
 * Shares one Parsec event messages receiver per domain name among all channel contexts, counting
 * references. CreateReceiversContextAsync holds a one-slot semaphore while it records the first
 * general settings and restarts existing receivers if those settings change. It then gets or
 * creates a receiver for each domain the channel lists and wraps them in a context. When that
 * context is disposed, OnReceiversContextDisposed takes the semaphore again and lowers each
 * receiver's count, disposing and forgetting a receiver once its count reaches zero. The static
 * state is read and changed only while the semaphore is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using ParsecPlugin.Parsec;
using ParsecPlugin.Settings.ChannelSpecificSettings;
using ParsecPlugin.Settings.GeneralSettings;

namespace ParsecPlugin
{
    internal static class ParsecEventMessagesReceiversManager
    {
        #region Static Fields

        /// <summary>
        /// One slot, so creation and release never change the dictionary or the reference counts at
        /// the same time.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The general settings that the live receivers were last started with; null until the
        /// first context is created.
        /// </summary>
        private static ParsecGeneralConnectionSettings _currentGeneralSettings;
        /// <summary>
        /// Keyed by domain name, with one entry for each domain still referenced by at least one
        /// undisposed context.
        /// </summary>
        private static readonly Dictionary<string, ConnectionContext> _connectionContexts = new Dictionary<string, ConnectionContext>();

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Creates an object that represents the event messages receivers.
        /// </summary>
        /// <param name="generalSettings">General plugin settings.</param>
        /// <param name="channelSpecificSettings">Channel-specific settings.</param>
        /// <param name="cancellationToken">Task cancellation token.</param>
        /// <returns>Instance of an object that represents the event messages receivers.</returns>
        public static async Task<ParsecEventMessagesReceiversContext> CreateReceiversContextAsync(
            ParsecGeneralConnectionSettings generalSettings,
            ParsecChannelSpecificSettings channelSpecificSettings,
            CancellationToken cancellationToken)
        {
            // If the cancellable wait throws, the try is never entered, so Release is not called
            // for a slot that was never taken.
            await Semaphore.WaitAsync(cancellationToken);
            try
            {
                // On the first call the settings are adopted as they are, so the comparison below
                // is false and nothing is reconfigured.
                if (_currentGeneralSettings == null)
                {
                    _currentGeneralSettings = generalSettings;
                }

                if (!_currentGeneralSettings.Equals(generalSettings))
                {
                    ReconfigureReceivers(generalSettings);
                    // The stored settings must be replaced before AcquireReceivers runs, because
                    // CreateReceiver reads the address and port from this field rather than from
                    // an argument.
                    _currentGeneralSettings = generalSettings;
                }

                // The domain names come from the channel settings, but the connection settings for
                // each domain are looked up in the general settings.
                var receivers = AcquireReceivers(
                    channelSpecificSettings.DomainNameDeviceIdsDictionary.Keys,
                    generalSettings);
                var result = new ParsecEventMessagesReceiversContext(channelSpecificSettings, receivers);
                // Subscribing here is what makes disposing the context release its receivers.
                result.Disposed += OnReceiversContextDisposed;

                return result;
            }
            finally
            {
                Semaphore.Release();
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Calls Start again on each existing receiver whose domain is still listed in the new
        /// settings. Receivers of domains no longer listed are left as they are. Listed domains
        /// without a receiver are skipped until a context asks for them.
        /// </summary>
        private static void ReconfigureReceivers(
            ParsecGeneralConnectionSettings generalConnectionSettings)
        {
            var parsecHostConfiguration = new ParsecHostConfiguration(
                generalConnectionSettings.Address,
                (int) generalConnectionSettings.Port);
            foreach (var domainConnectionSettings in generalConnectionSettings.ConnectionSettingsToDomains)
            {
                if (_connectionContexts.TryGetValue(
                    domainConnectionSettings.DomainName,
                    out var connectionContext))
                {
                    connectionContext.Receiver.Start(
                        parsecHostConfiguration,
                        domainConnectionSettings);
                }
            }
        }

        /// <summary>
        /// Each domain that resolves to a connection context adds one to its count. Example: two
        /// channels that both list domain A share one receiver, and its count is 2. Domains missing
        /// from the general settings are left out of the result.
        /// </summary>
        private static List<ParsecEventMessagesReceiver> AcquireReceivers(
            IEnumerable<string> domainNames,
            ParsecGeneralConnectionSettings generalSettings)
        {
            var result = new List<ParsecEventMessagesReceiver>();

            foreach (var domainName in domainNames)
            {
                var connectionContext = GetOrCreateConnectionContext(domainName, generalSettings);
                if (connectionContext == null)
                    continue;
                result.Add(connectionContext.Receiver);
                connectionContext.ReferenceCount++;
            }

            return result;
        }

        private static ConnectionContext GetOrCreateConnectionContext(
            string domainName,
            ParsecGeneralConnectionSettings generalSettings)
        {
            // An existing receiver is returned as it is, whatever domain settings it was started
            // with.
            if (_connectionContexts.TryGetValue(domainName, out var connectionContext))
            {
                return connectionContext;
            }

            var domainSettings = generalSettings.ConnectionSettingsToDomains.FirstOrDefault(
                dt => dt.DomainName == domainName);
            if (domainSettings == null)
                return null;

            var eventMessagesReceiver = CreateReceiver(domainSettings);
            // A new context starts with a count of zero; AcquireReceivers increments it right
            // after.
            connectionContext = new ConnectionContext
            {
                Receiver = eventMessagesReceiver
            };
            _connectionContexts.Add(domainName, connectionContext);
            return connectionContext;
        }

        private static ParsecEventMessagesReceiver CreateReceiver(
            DomainConnectionSettings domainConnectionSettings)
        {
            var parsecHostConfiguration = new ParsecHostConfiguration(
                _currentGeneralSettings.Address,
                (int)_currentGeneralSettings.Port);

            var result = new ParsecEventMessagesReceiver();
            result.Start(parsecHostConfiguration, domainConnectionSettings);
            return result;
        }

        /// <summary>
        /// This handler is async void because it handles an event, so no caller can observe its
        /// exceptions; they are caught and logged here instead.
        /// </summary>
        private static async void OnReceiversContextDisposed(ParsecEventMessagesReceiversContext sender,
            IList<ParsecEventMessagesReceiver> receivers)
        {
            try
            {
                // The wait takes no cancellation token, so a release cannot be abandoned halfway.
                await Semaphore.WaitAsync();
                try
                {
                    sender.Disposed -= OnReceiversContextDisposed;
                    ReleaseReceivers(receivers);
                }
                finally
                {
                    Semaphore.Release();
                }
            }
            catch (Exception exception)
            {
                ParsecLogger.LogException(
                    exception,
                    "The error occurred while handling disposal of the event messages receiver.");
            }
        }

        private static void ReleaseReceivers(
            IList<ParsecEventMessagesReceiver> parsecEventMessagesReceivers)
        {
            foreach (var eventMessagesReceiver in parsecEventMessagesReceivers)
            {
                var domainName = eventMessagesReceiver.DomainName;

                // The indexer throws KeyNotFoundException if the domain is absent. The catch in
                // the handler then logs it, and the remaining receivers in the list keep their
                // counts.
                var connectionContext = _connectionContexts[eventMessagesReceiver.DomainName];
                connectionContext.ReferenceCount--;

                // Example: channels X and Y both use domain A, so its count is 2. Disposing X
                // leaves 1 and the receiver keeps running. Disposing Y brings it to 0, which
                // removes the entry and disposes the receiver.
                if (connectionContext.ReferenceCount == 0)
                {
                    _connectionContexts.Remove(domainName);
                    connectionContext.Receiver.Dispose();
                }
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Pairs a shared receiver with the number of live contexts that are using it.
        /// </summary>
        private class ConnectionContext
        {
            #region Instance Properties

            public int ReferenceCount { get; set; }

            public ParsecEventMessagesReceiver Receiver { get; set; }

            #endregion
        }

        #endregion
    }
}
