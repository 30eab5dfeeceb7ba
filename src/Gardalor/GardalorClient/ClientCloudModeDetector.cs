/*
 * Reports cloud mode by asking the client application, and treats a missing client application as
 * not cloud.
 */
namespace Gardalor.GardalorClient
{
    internal class ClientCloudModeDetector : ICloudModeDetector, IService
    {
        public bool IsCloud
        {
            get
            {
                var client = GardalorApplication.GetClientApplication();
                return client != null && client.IsCloud();
            }
        }
    }
}
