/*
 * Declares a service that publishes a user's cloud connection information.
 */
using Gardalor.CloudIntegration.DataTransferObjects;

interface ICloudUserConnectionSync
    : Gardalor.IService
{
    void PublishUserConnection(CloudUserConnectionInformation information);
}
