/*
 * Predicate that tests a subscriber id together with a stream token.
 */
using System;

internal interface ISubscriberFilter
{
    bool Matches(Guid subscriberId, IStreamToken token);
}
