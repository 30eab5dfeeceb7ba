/*
 * Pairs factors of different types that share a key. The first factor with a given key waits in a
 * concurrent dictionary. A later factor with the same type refreshes that wait, and a factor of
 * another type within 30 seconds yields the matched pair and clears the entry. A background loop,
 * started by Start and ended by Dispose, removes entries older than 40 seconds once a second and
 * raises FactorExpired for each of them.
 */
using Gardalor.FaceLogger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ParsecPlugin.TwoFactorVerification
{
    internal class FactorStorage : IDisposable
    {
        private const int SecondFactorTimeoutMs = 30000;

        /// <summary>
        /// This is longer than the 30-second matching window. A waiting factor between 30 and 40
        /// seconds old is therefore replaced in TryMatch rather than matched.
        /// </summary>
        private const int ExpirationTimeoutMs = 40000;

        private const int CleanupIntervalMs = 1000;

        public event Action<_0a4cYdSlSAJncjee1Z5YYYN3zCo> FactorExpired;
        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// The output list is never null; it is empty on a false result and holds the new factor
        /// followed by the stored one on a true result.
        /// </summary>
        public bool TryMatch(_0a4cYdSlSAJncjee1Z5YYYN3zCo factor, out List<_0a4cYdSlSAJncjee1Z5YYYN3zCo> matchedFactors)
        {
            matchedFactors = new List<_0a4cYdSlSAJncjee1Z5YYYN3zCo>();
            _0a4cYdSlSAJncjee1Z5YYYN3zCo storedFactor;
            string key = factor.Key;
            if (!_pendingFactors.TryGetValue(key, out storedFactor))
            {
                _pendingFactors.TryAdd(key, factor);
                return false;
            }

            // For example, two identified-face events for the same id just move the stored time
            // forward, which extends the wait.
            if (storedFactor._HU4Xmh7Vo3JbPHJVTKnBGXUopR2 == factor._HU4Xmh7Vo3JbPHJVTKnBGXUopR2)
            {
                storedFactor._fbPA9qfabSPlhHtJVUV8j1AXThGA = factor._fbPA9qfabSPlhHtJVUV8j1AXThGA;
                return false;
            }

            _0a4cYdSlSAJncjee1Z5YYYN3zCo removedFactor;
            // The removal can fail if the cleanup loop or another caller took the entry after
            // TryGetValue. In that case the new factor starts a fresh wait.
            if (!_pendingFactors.TryRemove(key, out removedFactor))
            {
                _pendingFactors.TryAdd(key, factor);
                return false;
            }

            // When this check on the two times with SecondFactorTimeoutMs returns true, the stored
            // factor counts as too old. It is logged, and the newcomer takes its place as the
            // waiting factor.
            if (_xXsO3ptbhiRTr1ow9EdoHuiVtUk._fULv6CZ9RbGq4un7C2sEhRr5Rmj(factor._fbPA9qfabSPlhHtJVUV8j1AXThGA, storedFactor._fbPA9qfabSPlhHtJVUV8j1AXThGA, SecondFactorTimeoutMs, true))
            {
                _9lJilBa1Fiw8fYbk5omGohb4LYH._LeFMzWM1C5wd1bpPINAXuqHxwkL($"Second factor for {key} expired, waited since {storedFactor._fbPA9qfabSPlhHtJVUV8j1AXThGA}");
                _pendingFactors.TryAdd(key, factor);
                return false;
            }

            matchedFactors = new List<_0a4cYdSlSAJncjee1Z5YYYN3zCo> { factor, storedFactor };
            return true;
        }

        public void Start()
        {
            // Nothing removes expired factors until this is called. CleanupLoop is async void, so
            // the task only covers its run up to the first await.
            Task task = new Task(CleanupLoop);
            task.Start();
        }

        private async void CleanupLoop()
        {
            try
            {
                while (true)
                {
                    // Once Dispose cancels the token, either this check or the delay throws
                    // OperationCanceledException, which ends the loop quietly.
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    RemoveExpiredFactors();
                    await Task.Delay(CleanupIntervalMs, _cancellationTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other exception ends the cleanup loop for good after being logged.
                _9lJilBa1Fiw8fYbk5omGohb4LYH._n2XRuiGaR9egf3DnS6nOJNZC8dw(ex, "An error occurred while removing factors");
            }
        }

        private void RemoveExpiredFactors()
        {
            int expirationTimeoutMs = ExpirationTimeoutMs;
            DateTime currentTime = DateTime.UtcNow;

            // The keys are collected into a list first, and each entry is then removed separately
            // with TryRemove.
            List<string> keysToRemove = (from kvp in _pendingFactors
                where _xXsO3ptbhiRTr1ow9EdoHuiVtUk._fULv6CZ9RbGq4un7C2sEhRr5Rmj(currentTime, kvp.Value._fbPA9qfabSPlhHtJVUV8j1AXThGA, expirationTimeoutMs, true)
                select kvp.Key).ToList();

            if (keysToRemove.Count == 0)
            {
                return;
            }

            foreach (string text in keysToRemove)
            {
                _0a4cYdSlSAJncjee1Z5YYYN3zCo removedFactor;
                // TryMatch may have removed the entry in the meantime, and in that case no event
                // is raised for it.
                if (_pendingFactors.TryRemove(text, out removedFactor))
                {
                    // Handlers run on the cleanup loop's thread, not on the thread that called
                    // ProcessEvent.
                    FactorExpired?.Invoke(removedFactor);
                }
            }

            // The log lists every key that was selected, including any that TryMatch removed
            // first.
            string text2 = string.Join(", ", keysToRemove);
            _9lJilBa1Fiw8fYbk5omGohb4LYH._LeFMzWM1C5wd1bpPINAXuqHxwkL($"Removed {keysToRemove.Count} expired keys. {text2}");
        }

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private readonly ConcurrentDictionary<string, _0a4cYdSlSAJncjee1Z5YYYN3zCo> _pendingFactors =
            new ConcurrentDictionary<string, _0a4cYdSlSAJncjee1Z5YYYN3zCo>();
    }
}
