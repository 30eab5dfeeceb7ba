/*
 * Decides whether a decode request belongs to the subscriber with the given Guid.
 */
using System;

using Gardalor.DecodingSystem;

internal interface ISubscriptionMatcher
{
	bool MatchesSubscriber(Guid subscriberId, DecodeRequest request);
}
