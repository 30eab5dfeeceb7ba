/*
 * A face-recognition factor keyed by the recognised person's external id. It has an event time
 * that FactorStorage can overwrite and a type id that is shared by every FaceFactor.
 */
using Gardalor.RealTimeFrameProviding;
using System;

namespace ParsecPlugin.TwoFactorVerification
{
    internal class FaceFactor : _0a4cYdSlSAJncjee1Z5YYYN3zCo
    {
        private readonly string _externalId;
        private DateTime _eventTime;
        private readonly Guid _factorTypeId;

        public FaceFactor(DateTime eventTime, string externalId)
        {
            // Every FaceFactor returns the same type GUID, so FactorStorage treats two face
            // factors with the same key as a repeat rather than a match.
            _factorTypeId = typeof(FaceFactor).GUID;
            _externalId = externalId;
            _fbPA9qfabSPlhHtJVUV8j1AXThGA = eventTime;
        }

        public string Key => _externalId;

        /// <summary>
        /// The setter lets FactorStorage refresh the time when the same face is seen again.
        /// </summary>
        public DateTime _fbPA9qfabSPlhHtJVUV8j1AXThGA
        {
            get { return _eventTime; }
            set { _eventTime = value; }
        }

        public Guid _HU4Xmh7Vo3JbPHJVTKnBGXUopR2 => _factorTypeId;
    }
}
