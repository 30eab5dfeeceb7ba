/*
 * Keeps a saved set of monitoring server URLs. The constructor loads it from a Base64 text file in
 * the configuration folder. If the file is absent or doesn't yield a
 * MonitoringAuthenticateHistory, an empty history is used instead. AddToHistory adds a new URL,
 * trims the set to MaxHistorySize and rewrites the whole file on a thread-pool worker. The
 * deserialization hook on MonitoringAuthenticateHistory replaces a missing ServerUrls with an
 * empty set, so readers can treat it as non-null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor.GUI;

namespace Gardalor.MonitoringClient
{
    public class AuthenticateHistoryReaderWriter
    {
        private const string AuthHistoryFileName = "MonitoringAuthHistory.Conf";
        private const int MaxHistorySize = 15;

        public MonitoringAuthenticateHistory AuthenticateHistory => _history;

        private MonitoringAuthenticateHistory _history = new MonitoringAuthenticateHistory();

        public AuthenticateHistoryReaderWriter()
        {
            LoadHistory();
        }

        public void AddToHistory(string serverUrl)
        {
            if (string.IsNullOrEmpty(serverUrl))
            {
                throw new ArgumentException("Null or empty ServerUrl");
            }

            // A duplicate returns early, so the file is not rewritten.
            if (_history.ServerUrls.Contains(serverUrl))
            {
                return;
            }

            _history.ServerUrls.Add(serverUrl);
            if (_history.ServerUrls.Count > MaxHistorySize)
            {
                // Adding a 16th URL removes the first entry in the set's enumeration order,
                // bringing the count back to 15.
                _history.ServerUrls.Remove(_history.ServerUrls.ElementAt(0));
            }
            UpdateHistory();
        }

        private void LoadHistory()
        {
            try
            {
                var filePath = Path.Combine(PathService.GetConfigurationPath(), AuthHistoryFileName);
                if (File.Exists(filePath))
                {
                    // A result of any other type becomes null through the as cast and is replaced
                    // just below.
                    _history = BinarySerializer.TryDeserializeFromBase64(File.ReadAllText(filePath)) as MonitoringAuthenticateHistory;
                }

                if (_history == null)
                {
                    _history = new MonitoringAuthenticateHistory();
                }
            }
            catch (ArgumentException e)
            {
                // The assignment above happens only after the read and deserialize return, so on
                // this path _history still holds the empty instance from its field initializer.
                ExceptionWindow.Show(e, string.Empty);
            }
        }

        private void UpdateHistory()
        {
            // The worker serializes _history as it is when the item runs, not as it was when
            // AddToHistory queued the write.
            ThreadPool.QueueUserWorkItem(st =>
            {
                try
                {
                    File.WriteAllText(Path.Combine(PathService.GetConfigurationPath(), AuthHistoryFileName), BinarySerializer.TrySerializeToBase64(_history));
                }
                catch (ArgumentException ex)
                {
                    ExceptionWindow.Show(ex, "Path combine argument exception");
                }
            });
        }
    }

    [Serializable]
    [GardalorSerializable]
    public class MonitoringAuthenticateHistory
    {
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            if (ServerUrls == null)
            {
                ServerUrls = new HashSet<string>();
            }
        }

        /// <summary>
        /// Lets stored data that lacks this field deserialize; the field is then null until
        /// OnDeserializedMethod fills it.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        public HashSet<string> ServerUrls = new HashSet<string>();
    }
}
