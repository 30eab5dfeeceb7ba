/*
 * Holds one FaceDatabaseClientCache per FaceDatabaseDescription behind a lazily created
 * process-wide instance, so callers asking for the same database share one cache and one
 * background update loop. Both creating methods add a missing cache under the lock and start its
 * InitializeAsync in the background without waiting, so a returned cache may not be loaded yet.
 * FindFaceDatabaseClientCache only looks up.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FaceRecognition.Client.Common
{
    /// <summary>
    /// FaceDatabaseClientCacheManager
    /// </summary>
    internal class FaceDatabaseClientCacheManager
    {
        /// <summary>Instance</summary>
        public static FaceDatabaseClientCacheManager Instance => LazyInstance.Value;

        /// <summary>
        /// Guards _caches so concurrent lookups and creations can't add the same description twice
        /// or start two initializations.
        /// </summary>
        private readonly object _locker = new object();
        private readonly Dictionary<FaceDatabaseDescription, FaceDatabaseClientCache> _caches;

        private FaceDatabaseClientCacheManager()
        {
            _caches = new Dictionary<FaceDatabaseDescription, FaceDatabaseClientCache>();
        }

        /// <summary>
        /// Gets cache for specified database.
        /// </summary>
        public FaceDatabaseClientCache GetFaceDatabaseClientCache(
            IFaceDatabaseRemoteProvider databaseRemoteProvider)
        {
            lock (_locker)
            {
                // Lookup relies on FaceDatabaseDescription's equality and hashing as a dictionary
                // key.
                if (_caches.ContainsKey(databaseRemoteProvider.FaceDatabaseDescription))
                {
                    return _caches[databaseRemoteProvider.FaceDatabaseDescription];
                }

                var databaseCache = new FaceDatabaseClientCache(databaseRemoteProvider.FaceDatabaseDescription);
                _caches.Add(databaseRemoteProvider.FaceDatabaseDescription, databaseCache);

                // The Task wraps an async lambda, so it completes at the lambda's first await.
                // Failures from InitializeAsync are handled only by this try/catch, since nothing
                // awaits the task.
                var task = new Task(async () =>
                {
                    try
                    {
                        await databaseCache.InitializeAsync(databaseRemoteProvider);
                    }
                    catch (Exception e)
                    {
                        LogManager.LogException(e, "Failed to initialize client cache");
                    }
                });
                
                task.Start();
                
                // Returned while initialization may still be running, so early reads can wait on
                // it or see empty collections.
                return _caches[databaseRemoteProvider.FaceDatabaseDescription];
            }
        }

        public void InitializeAllCachesByPlugin(Gardalor.IPluginClientToolSet pluginClientToolSet, Guid pluginId)
        {
            lock (_locker)
            {
                var faceDatabaseDescriptionProvider = new FaceDatabaseDescriptionProvider(pluginClientToolSet);
                var faceDatabaseDescriptions = faceDatabaseDescriptionProvider.GetAllDescriptions(pluginId);

                foreach (var description in faceDatabaseDescriptions)
                {
                    // Descriptions already cached are skipped, so calling this again only adds
                    // databases that are new.
                    if (_caches.ContainsKey(description))
                    {
                        continue;
                    }

                    FaceDatabaseClientCache databaseCache = new FaceDatabaseClientCache(description);
                    _caches.Add(description, databaseCache);

                    // Each new cache gets its own remote provider built from the plugin tool set,
                    // unlike GetFaceDatabaseClientCache, which uses the caller's provider.
                    var databaseRemoteProvider = new FaceDatabaseRemoteProvider(description, pluginClientToolSet);

                    Task.Run(async () =>
                    {
                        try
                        {
                            await databaseCache.InitializeAsync(databaseRemoteProvider);
                        }
                        catch (Exception e)
                        {
                            LogManager.LogException(e, "Failed to initialize client cache");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Gets cache for specified database.
        /// </summary>
        public FaceDatabaseClientCache FindFaceDatabaseClientCache(
            FaceDatabaseDescription faceDatabaseDescription)
        {
            lock (_locker)
            {
                // Never creates a cache; returns null for an unknown description.
                return _caches.ContainsKey(faceDatabaseDescription) ? _caches[faceDatabaseDescription] : null;
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the single manager once, even if first accessed
        /// from several threads.
        /// </summary>
        private static readonly Lazy<FaceDatabaseClientCacheManager> LazyInstance =
            new Lazy<FaceDatabaseClientCacheManager>(() => new FaceDatabaseClientCacheManager());
    }
}
