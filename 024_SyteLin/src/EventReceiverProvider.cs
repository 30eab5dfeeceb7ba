/*
 * Keeps one shared EventReceiver and its client per general settings. A call with settings that
 * differ by Equals from the stored ones disposes the old receiver and client and creates new ones.
 * Otherwise the existing receiver is returned.
 */
using System;
using Gardalor;
using MiteNo;

internal static class EventReceiverProvider
{
    private static readonly object _syncRoot = new object();
    private static RusGuardGeneralSettings _currentSettings;
    private static EventReceiver _receiver;
    private static RusGuardClient _client;
    public static EventReceiver GetReceiver(RusGuardGeneralSettings settings, IMcLogger logger)
    {
        lock (_syncRoot)
        {
            if (_currentSettings == null || !_currentSettings.Equals(settings))
            {
                // The caller's settings object itself is stored, not a copy.
                _currentSettings = settings;
                return CreateReceiver(settings, logger);
            }

            if (_receiver != null)
                return _receiver;

            return CreateReceiver(settings, logger);
        }
    }

    private static EventReceiver CreateReceiver(RusGuardGeneralSettings settings, IMcLogger logger)
    {
        if (_receiver != null)
        {
            // The receiver is disposed before the client it uses.
            _receiver.Dispose();
        }

        if (_client != null)
        {
            _client.Dispose();
        }

        _client = RusGuardClient.CreateClient(settings);
        _receiver = new EventReceiver(_client, logger);

        return _receiver;
    }
}
