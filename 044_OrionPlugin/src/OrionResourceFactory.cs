/*
 * Lets the shared-resource machinery create an Orion client wrapper from general settings by
 * passing the address, login, password and cancellation token to the wrapper's asynchronous
 * factory.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommonTools.Tools.SharedResource;
using MacroscopSDK;
using OrionPlugin.Settings;

internal class OrionResourceFactory :
    IResourceFactory<OrionClientWrapper, OrionGeneralSettings>
{

    public async Task<OrionClientWrapper> CreateResourceAsync(OrionGeneralSettings connectionSettings, CancellationToken cancellationToken)
    {
        return await OrionClientWrapper.CreateAsync(connectionSettings.Address, connectionSettings.Login,
            connectionSettings.Password, cancellationToken);
    }
}
