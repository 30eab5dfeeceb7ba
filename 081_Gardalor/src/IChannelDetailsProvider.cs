/*
 * Declares a service returning channel details for a request, or default details.
 */
using Gardalor;

public interface IChannelDetailsProvider : IService
{
    IChannelDetails GetDetails(IChannelDetailsRequest request);

    IChannelDetails GetDefaultDetails();
}
