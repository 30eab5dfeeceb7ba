/*
 * Entry point for two-factor checks. ProcessEvent offers each raw event to the parsers in order.
 * The first factor produced goes to a FactorStorage, which the constructor creates and starts.
 * FactorsMatched is raised with the pair when storage finds a partner, and FactorExpired relays
 * factors that timed out.
 */
using System;
using System.Collections.Generic;

namespace ParsecPlugin.TwoFactorVerification
{
    internal class TwoFactorVerifier
    {
        private readonly _e1DjNuhb7EnHIS9aOxbtpCQiPwq[] _parsers;
        private readonly FactorStorage _factorStorage;

        public TwoFactorVerifier(_e1DjNuhb7EnHIS9aOxbtpCQiPwq[] parsers)
        {
            _parsers = parsers;
            _factorStorage = new FactorStorage();
            _factorStorage.FactorExpired += OnFactorExpired;
            // The cleanup loop starts here, and nothing in this class disposes the storage.
            _factorStorage.Start();
        }

        public event Action<List<_0a4cYdSlSAJncjee1Z5YYYN3zCo>> FactorsMatched;
        public event Action<_0a4cYdSlSAJncjee1Z5YYYN3zCo> FactorExpired;
        /// <summary>
        /// Events that no parser accepts are ignored. Every exception is logged and swallowed, so
        /// callers never see a failure.
        /// </summary>
        public void ProcessEvent(object eventData)
        {
            try
            {
                _0a4cYdSlSAJncjee1Z5YYYN3zCo factor;
                if (!TryParseFactor(eventData, out factor))
                {
                    return;
                }

                List<_0a4cYdSlSAJncjee1Z5YYYN3zCo> matchedFactors;
                if (!_factorStorage.TryMatch(factor, out matchedFactors))
                {
                    return;
                }

                // This is raised synchronously on the thread that called ProcessEvent.
                FactorsMatched?.Invoke(matchedFactors);
            }
            catch (Exception ex)
            {
                _9lJilBa1Fiw8fYbk5omGohb4LYH._n2XRuiGaR9egf3DnS6nOJNZC8dw(ex, "Error processing event for two-factor verification");
            }
        }

        private void OnFactorExpired(_0a4cYdSlSAJncjee1Z5YYYN3zCo factor)
        {
            // This runs on FactorStorage's cleanup thread.
            FactorExpired?.Invoke(factor);
        }

        private bool TryParseFactor(object eventData, out _0a4cYdSlSAJncjee1Z5YYYN3zCo factor)
        {
            // The first parser that returns true wins, so the order of the array decides which
            // parser handles an event that several could accept.
            foreach (_e1DjNuhb7EnHIS9aOxbtpCQiPwq item in _parsers)
            {
                if (item._kvDDAzlteeGnPPUJ2GKjLveeoQl(eventData, out factor))
                {
                    return true;
                }
            }
            factor = null;
            return false;
        }
    }
}
