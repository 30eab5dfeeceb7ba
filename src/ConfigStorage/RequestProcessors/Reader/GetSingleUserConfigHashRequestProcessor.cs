/*
 * Returns the configuration hash for the requesting user by delegating to
 * ISingleUserConfigHashService; the attribute requires auth, a loaded config and a license before
 * the request gets here.
 */
using Gardalor.ClientServer;
using Gardalor.Config.ConfigHash;
using Gardalor.Config.ConfigHash.Requests;

namespace ConfigStorage.RequestProcessors.Reader
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true)]
    class GetSingleUserConfigHashRequestProcessor : SingleObjectRequestProcessor<GetSingleUserConfigHashRequest, SingleUserConfigHash>
    {
        private readonly ISingleUserConfigHashService _synchronizedSingleUserConfigHashProvider;

        public GetSingleUserConfigHashRequestProcessor(ISingleUserConfigHashService synchronizedSingleUserConfigHashProvider)
        {
            _synchronizedSingleUserConfigHashProvider = synchronizedSingleUserConfigHashProvider;
        }

        protected override SingleUserConfigHash ProcessAndGetResult(GetSingleUserConfigHashRequest request)
        {
            // Only the local URL from the request's server URLs is used; it is passed to the
            // service together with the authenticated User from the base class.
            string localUrl = request.ServerUrls.LocalUrl;

            return _synchronizedSingleUserConfigHashProvider.GetSingleUserConfigHashAsync(User, localUrl);
        }
    }
}
