/*
 * Declares a service that hands out a faces client instance.
 */
using Gardalor;

internal interface IFaceClientProvider : IService
{
    IFacesClient GetFaceClient();
}
