/*
 * Shares OrionServiceFacade connections keyed by general settings, using the base
 * SharedResourceHolder.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommonTools.Tools.SharedResource;
using OrionPlugin.Settings;

namespace OrionPlugin.Service
{
    class OrionClientPool : SharedResourceHolder<OrionServiceFacade, OrionGeneralSettings, OrionCashHolderFactory>
    {
    }

    class OrionCashHolderFactory : IResourceFactory<OrionServiceFacade, OrionGeneralSettings>
    {
        public async Task<OrionServiceFacade> CreateResourceAsync(OrionGeneralSettings connectionSettings, CancellationToken cancellationToken)
        { 
            // Only Address, Login and Password are passed on. The cancellation token goes to the
            // facade's own asynchronous creation.
            return await OrionServiceFacade.CreateAsync(connectionSettings.Address, connectionSettings.Login, connectionSettings.Password, cancellationToken);
        }
    }
}
