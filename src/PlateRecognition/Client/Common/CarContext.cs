/*
 * Bundles the plugin tool set, a plate database client cache and a database presenter into one
 * ICarContext. Both public Create overloads build a CarDatabaseRemoteProvider, one from an analyst
 * plugin id and channel and one from a PlateDatabaseDescription, and pass it to the private
 * Create. That method gets the cache from the PlateDatabaseClientCacheManager singleton and then
 * asks CarDatabasePresenter for a presenter bound to that cache. The constructor is private, so
 * instances are created only through Create.
 */
using Gardalor;

using System;

using PlateRecognition.Client.CarDatabase;

namespace PlateRecognition.Client.Common
{
    internal class CarContext : ICarContext
    {
	    private CarContext(IPluginClientToolSet pluginToolSet, PlateDatabaseClientCache clientCache, ICarDatabasePresenter databasePresenter)
        {
            PluginToolSet = pluginToolSet;
            ClientCache = clientCache;
            DatabasePresenter = databasePresenter;
        }

        public IPluginClientToolSet PluginToolSet { get; }

	    public PlateDatabaseClientCache ClientCache { get; }

        public ICarDatabasePresenter DatabasePresenter { get; }

        public static ICarContext Create(IPluginClientToolSet pluginToolSet, Guid channelIdOrEmpty, Guid analystPluginId)
        {
            return Create(new CarDatabaseRemoteProvider(pluginToolSet, analystPluginId, channelIdOrEmpty), pluginToolSet);
        }

        public static ICarContext Create(PlateDatabaseDescription plateDatabaseDescription, IPluginClientToolSet pluginToolSet)
        {
            return Create(new CarDatabaseRemoteProvider(plateDatabaseDescription, pluginToolSet), pluginToolSet);
        }

        private static ICarContext Create(CarDatabaseRemoteProvider remoteProvider, IPluginClientToolSet pluginToolSet)
        {
            // The cache must exist first because the presenter is obtained with it.
            var plateDatabaseCache = GetPlateDatabaseCache(remoteProvider);

            var databasePresenter = CarDatabasePresenter.GetService(pluginToolSet, plateDatabaseCache);
            return new CarContext(pluginToolSet, plateDatabaseCache, databasePresenter);
        }

        private static PlateDatabaseClientCache GetPlateDatabaseCache(ICarDatabaseRemoteProvider remoteProvider)
        {
            // The cache is not constructed here; it comes from the static manager instance, given
            // the remote provider.
            return PlateDatabaseClientCacheManager.Instance.GetDatabaseClientCache(remoteProvider);
        }
    }
}
