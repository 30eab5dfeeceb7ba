/*
 * Merges two configuration systems while handling a request. A ConfigStorageClient is opened for
 * the attached server with its auth info, and another for the new storage with super-user auth.
 * Both use a 60000 timeout. ConfigMerger.MergeSystems is then called with the new storage first
 * and the current one second. All the work runs in the validation step, and any failure is
 * returned as a ConfigStorageException.
 */
using System;

using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.Serialization;

namespace ConfigStorage.RequestProcessors.Server
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedLicense = true, NeedAuth = false, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class MergeTwoSystemsRequestProcessor : RequestProcessor<MergeTwoSystemsRequest>
    {
        protected override Exception _ValidateRequestSafe(MergeTwoSystemsRequest request)
        {
            try
            {
                var currentStorageItemProvider = new ConfigStorageClient(request.AttachedServerUrl, request.AttachedAuthInfo, 60000);
                var newStorageItemProvider = new ConfigStorageClient(request.NewStorageUrl, request.NewStorageSuperAuthInfo, 60000);
                ConfigMerger.MergeSystems(newStorageItemProvider, currentStorageItemProvider);
            }
            catch (Exception ex)
            {
                return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
            }

            return null;
        }

        /// <summary>
        /// Nothing is left to do here because the merge already ran during validation.
        /// </summary>
        protected override void ProcessRequestInternal(MergeTwoSystemsRequest request) { }
    }
}
