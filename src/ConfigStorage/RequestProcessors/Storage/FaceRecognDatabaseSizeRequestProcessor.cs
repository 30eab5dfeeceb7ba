/*
 * Answers a face-database size request with one value taken from the stored configuration, which
 * is read through the synchronizer's config reader. The registration requires config and licence
 * but no authentication, so no rights check happens here.
 */
using System.Linq;
using Gardalor.ClientServer;
using Gardalor.ClientServer.FaceRecognitionLicense;
using Gardalor.Config;

namespace ConfigStorage.RequestProcessors.Storage
{
    [RequestProcessorRegInfo(NeedSameVersion = false, NeedAuth = false, NeedConfig = true, NeedLicense = true, CanExecuteWhenIncorrectState = false)]
    class FaceRecognDatabaseSizeRequestProcessor : RedirectStreamedRequestProcessor<FaceRecognDatabaseSizeRequest, object>
    {
        private readonly IServerConfigProvider _configStorageReader;

        public FaceRecognDatabaseSizeRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
            // The same reader is also handed to the base class; this field is the one GetData
            // queries.
            _configStorageReader = configStorageService.ConfigStorageReader;
        }

        protected override object GetData(FaceRecognDatabaseSizeRequest request)
        {
            // Returns the largest face-database limit among all servers' licences. Max throws on
            // an empty server list, and a null LicParams throws too.
            return _configStorageReader.GetConfig().Servers.Select(server => server.LicParams).Select(@params => @params.MaxFaceRecognDatabaseSize).Max();
        }
    }
}
