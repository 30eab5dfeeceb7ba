/*
 * Keeps one PlateDatabaseClientCache per database description for the whole process, reached
 * through a lazily created singleton. Caches are created under a lock, and their slow
 * initialization is started on the thread pool after the lock is released. A cache is either
 * created on demand from a remote provider or created in bulk for every description a plugin tool
 * set reports. Lookup returns null when no cache exists.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Common
{
    internal class PlateDatabaseClientCacheManager
    {
        public static PlateDatabaseClientCacheManager Instance => LazyInstance.Value;

        private readonly object _locker = new object();
        /// <summary>
        /// Keys follow PlateDatabaseDescription equality, so descriptions with the same host and
        /// database name share one cache.
        /// </summary>
        private readonly Dictionary<PlateDatabaseDescription, PlateDatabaseClientCache> _caches = new Dictionary<PlateDatabaseDescription, PlateDatabaseClientCache>();

        /// <summary>
        /// Returns the existing cache when one is present, even if it is still initializing.
        /// Otherwise it creates the cache and starts filling it in the background, so the cache may
        /// still be empty when this returns.
        /// </summary>
        public PlateDatabaseClientCache GetDatabaseClientCache(ICarDatabaseRemoteProvider databaseRemoteProvider)
        {
            lock (_locker)
            {
                if (_caches.ContainsKey(databaseRemoteProvider.PlateDatabaseDescription))
                {
                    return _caches[databaseRemoteProvider.PlateDatabaseDescription];
                }

                var databaseCache = new PlateDatabaseClientCache(databaseRemoteProvider.PlateDatabaseDescription);
                databaseCache.StartInitializing(databaseRemoteProvider);
                _caches.Add(databaseRemoteProvider.PlateDatabaseDescription, databaseCache);

                return _caches[databaseRemoteProvider.PlateDatabaseDescription];
            }
        }

        /// <summary>
        /// Only descriptions without a cache get a new one, together with a new remote provider.
        /// Initialization runs outside the lock, and failures are only logged.
        /// </summary>
        public void InitializeAllCachesByPlugin(IPluginClientToolSet pluginClientToolSet)
        {
            lock (_locker)
            {
                var descriptions = new PlateDatabaseDescriptionProvider(pluginClientToolSet);

                foreach (var description in descriptions.GetAllDescriptions())
                {
                    if (!_caches.ContainsKey(description))
                    {
                        var databaseCache = new PlateDatabaseClientCache(description);
                        _caches.Add(description, databaseCache);

                        var databaseRemoteProvider = new CarDatabaseRemoteProvider(description, pluginClientToolSet);
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                await databaseCache.InitializeAsync(databaseRemoteProvider);
                            }
                            catch (Exception ex)
                            {
                                PlateRecognitionCommon.Logger.LogException(ex, "Failed to initialize database cache {C2839E08-93B5-4705-BBAE-B0AE94E5BCFE}");
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no cache has been created for the description.
        /// </summary>
        public PlateDatabaseClientCache FindFaceDatabaseClientCache(PlateDatabaseDescription faceDatabaseDescription)
        {
            lock (_locker)
            {
                return _caches.ContainsKey(faceDatabaseDescription) ? _caches[faceDatabaseDescription] : null;
            }
        }

        private static readonly Lazy<PlateDatabaseClientCacheManager> LazyInstance = new Lazy<PlateDatabaseClientCacheManager>(() => new PlateDatabaseClientCacheManager());
    }
}
