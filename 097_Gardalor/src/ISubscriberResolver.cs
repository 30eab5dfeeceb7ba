/*
 * Maps a SubscriberKey to its DecodingSubscriber.
 */
using Gardalor.Sound;

public interface ISubscriberResolver
{
    DecodingSubscriber ResolveSubscriber(SubscriberKey key);
}
