/*
 * Wraps a WCF client built from the configured address. A login and password are exchanged for a
 * token, and that token is then used to list sections and fetch each section's device items, which
 * are split by item type into readers, loops and relays. A failed response on either call stops
 * the whole load with a PluginException. Cancellation is checked only between sections. Dispose
 * closes the channel, or aborts it when it is faulted or closing fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using OrionPlugin.Settings;
using OrionWsdlService;

class OrionApiClient : IDisposable
{
    readonly OrionProClient _orionClient;

    public OrionApiClient(OrionGeneralSettings settings)
    {
        _orionClient = OrionClientFactory.CreateOrionClient(settings.Address);
    }

    public async Task<TOperationResultString> GetLoginTokenAsync(string login, string password)
    {
        var passwordMd5 = MD5Helper.MD5Hash(password);
        // Only the MD5Helper result is sent, not the password itself. The service's result object
        // is returned unchecked, so the caller must test its Success flag.
        var response = await _orionClient.GetLoginTokenAsync(login, passwordMd5);

        return response.@return;
    }

    public async Task<List<SectionDevices>> LoadDevicesBySectionAsync(string token, CancellationToken cancellationToken)
    {
        var list = new List<SectionDevices>();

        var response = await _orionClient.GetSectionsAsync(token);
        if (!response.@return.Success)
            throw new PluginException("An error occured while get section list");

        var sections = response.@return.OperationResult.ToList();

        foreach (var section in sections)
        {
            // Checked before each per-section request, so a cancel during a request takes effect
            // only when the next section starts.
            cancellationToken.ThrowIfCancellationRequested();

            var itemsResponse = await _orionClient.GetSectionItemsAsync(section, token);
            if (!itemsResponse.@return.Success)
                throw new PluginException("An error occured while get device items");

            var items = itemsResponse.@return.OperationResult;
            var deviceItems = DistributeDeviceItems(section, items);

            list.Add(deviceItems);
        }

        return list;
    }

    public void Dispose()
    {
        // Calling Close on a faulted WCF channel throws, so Abort is the only way to release it.
        if (_orionClient.State == CommunicationState.Faulted)
        {
            _orionClient.Abort();
            return;
        }

        try
        {
            _orionClient.Close();
        }
        catch (CommunicationException)
        {
            _orionClient.Abort();
        }
        catch (TimeoutException)
        {
            _orionClient.Abort();
        }
    }

    /// <summary>
    /// Items whose ItemType is none of READER, LOOP or RELAY are dropped. The comparison is exact
    /// and case-sensitive.
    /// </summary>
    static SectionDevices DistributeDeviceItems(TSection section, TDeviceItem[] devicesItems)
    {
        var deviceReaders = devicesItems.Where(x => x.ItemType == "READER").ToList();
        var deviceLoops = devicesItems.Where(x => x.ItemType == "LOOP").ToList();
        var deviceRelays = devicesItems.Where(x => x.ItemType == "RELAY").ToList();

        return new SectionDevices(section, deviceLoops, deviceReaders, deviceRelays);
    }
}
