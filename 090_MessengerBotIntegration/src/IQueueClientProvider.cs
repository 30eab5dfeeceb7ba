/*
 * Declares a service that hands out a queue client instance.
 */
using Gardalor;

internal interface IQueueClientProvider : IService
{
    IQueueClient GetQueueClient();
}
