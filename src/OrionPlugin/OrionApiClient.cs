/*
 * Wraps a ServiceModel Orion client to get a login token and to load each section together with
 * its device items. GetLoginTokenAsync sends a hash of the password and returns the service result
 * unchanged. GetSectionsAsync fetches the section list, then requests each section's items in turn
 * and sorts them by item type into readers, loops and relays. Dispose closes the channel, or
 * aborts it when it is faulted or when closing fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using OrionPlugin.Settings;
using OrionWsdlService;
using IDisposable = System.IDisposable;

namespace OrionPlugin
{
    class OrionApiClient : IDisposable
    {
        private readonly OrionProClient _orionClient;

        public OrionApiClient(OrionGeneralSettings settings)
        {
            _orionClient = OrionClientFactory.CreateOrionClient(settings.Address);
        }

        public async Task<TOperationResultString> GetLoginTokenAsync(string login, string password)
        {
            // The password reaches the service only as the hash MD5Helper returns.
            var passwordHash = MD5Helper.MD5Hash(password);
            var response = await _orionClient.GetLoginTokenAsync(login, passwordHash);
            // Returned without checking Success, unlike GetSectionsAsync, so callers must inspect
            // the result themselves.
            return response.@return;
        }

        public async Task<List<SectionDevices>> GetSectionsAsync(string loginToken, CancellationToken ct)
        {
            var list = new List<SectionDevices>();
            var listResponse = await _orionClient.GetSectionsAsync(loginToken);
            if (!listResponse.@return.Success)
                throw new OrionException("An error occured while get section list");

            var sectionList = listResponse.@return.OperationResult.ToList();

            foreach (var section in sectionList)
            {
                // Cancellation is checked only between sections, because ct is not passed to the
                // service calls and a request already sent runs to completion.
                ct.ThrowIfCancellationRequested();

                // Sections are requested one at a time, and a failed request for any section
                // throws and discards every section already collected.
                var checkpointResponse = await _orionClient.GetSectionItemsAsync(section, loginToken);
                if (!checkpointResponse.@return.Success)
                    throw new OrionException("An error occured while get device items");

                var devicesItems = checkpointResponse.@return.OperationResult;

                var value = DistributeDeviceItems(section, devicesItems);

                list.Add(value);

            }

            return list;
        }

        public void Dispose()
        {
            // A faulted channel cannot be closed, so it is aborted directly.
            if (_orionClient.State == System.ServiceModel.CommunicationState.Faulted)
            {
                _orionClient.Abort();
                return;
            }

            try
            {
                // If Close throws one of the two exceptions caught below, Abort still tears the
                // channel down; any other exception propagates.
                _orionClient.Close();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                _orionClient.Abort();
            }
            catch (System.TimeoutException)
            {
                _orionClient.Abort();
            }
        }

        private static SectionDevices DistributeDeviceItems(TSection section, TDeviceItem[] devicesItems)
        {
            // The matches are case-sensitive, and items whose ItemType is none of these three
            // strings are dropped.
            var readers = devicesItems.Where(x => x.ItemType == "READER").ToList();
            var loops = devicesItems.Where(x => x.ItemType == "LOOP").ToList();
            var relays = devicesItems.Where(x => x.ItemType == "RELAY").ToList();
            var value = new SectionDevices(section, loops, readers, relays);
            return value;
        }
    }
}
