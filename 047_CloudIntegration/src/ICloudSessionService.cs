using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using System.Threading.Tasks;

interface ICloudSessionService : Gardalor.IService
{
    /// <summary>
    /// Links the server to a cloud account using the given credentials; the int and Guid meanings
    /// are not fixed by this contract.
    /// </summary>
    Task LinkCloudAccountAsync(CloudAccountCredentials credentials, int value, System.Guid id);
    Task RefreshSessionAsync();

    /// <summary>The session was lost (not closed by RefreshSessionAsync).</summary>
    event System.Action Disconnected;
}
