namespace SymeZo
{
    internal abstract partial class CommonVideoChannelRequestProcessor
    {
        /// <summary>
        /// The size asked for starts as the nearest of the gateway's sizes (GatewaySettings) to the one given so far;
        /// the request's own width and height parameters then replace it.
        /// </summary>
        protected bool ParseResolution()
        {
            Common.GetNearestResolution(ref _requestedResolutionX, ref _requestedResolutionY);
            return true;
        }
    }
}
