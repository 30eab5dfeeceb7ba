/*
 * Shares one disposable resource among consumers. The first GetResourceAsync while the count is
 * zero creates it through the factory. Later callers wait on a one-slot semaphore until creation
 * ends, and RemoveConsumer disposes the resource when the count returns to zero. Each
 * GetResourceAsync is meant to pair with one RemoveConsumer. A creation error is rethrown to
 * waiting consumers inside InvalidOperationException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CommonTools.Tools.SharedResource
{
    public class SharedResourceHolder<TResourceType, TSettingsType, TResourceFactory>
        where TResourceType: IDisposable
        where TResourceFactory : IResourceFactory<TResourceType, TSettingsType>, new()
    {
        /// <summary>
        /// One holder for each combination of generic arguments, built with a new factory.
        /// </summary>
        public static readonly SharedResourceHolder<TResourceType, TSettingsType, TResourceFactory> Instance =
            new SharedResourceHolder<TResourceType, TSettingsType, TResourceFactory>(new TResourceFactory());

        private readonly IResourceFactory<TResourceType, TSettingsType> _resourceFactory;
        private int _consumersCount;
        /// <summary>
        /// The semaphore starts with no free slot, so waiters block until the creator releases it;
        /// each waiter releases it again so the next one can pass.
        /// </summary>
        private SemaphoreSlim _createResourceLimitSemaphore = new SemaphoreSlim(0, 1);
        private CancellationTokenSource _resourceCreationCts;
        private TResourceType _disposableSharedResource;
        private Exception _resourceCreationException;
        private readonly object _consumersLock = new object();

        private SharedResourceHolder(IResourceFactory<TResourceType, TSettingsType> resourceFactory)
        {
            _resourceFactory = resourceFactory;
        }

        protected SharedResourceHolder() {}

        public int ConsumersCount
        {
            get { return Volatile.Read(ref _consumersCount); }
        }

        public async Task<TResourceType> GetResourceAsync(TSettingsType settings, CancellationToken cancellationToken)
        {
            SemaphoreSlim semaphore;
            bool isFirstConsumer;
            var creationToken = CancellationToken.None;
            lock (_consumersLock)
            {
                // The semaphore is captured under the lock, so this call keeps its own
                // generation's instance even if RemoveConsumer replaces the field.
                semaphore = _createResourceLimitSemaphore;
                isFirstConsumer = Interlocked.Increment(ref _consumersCount) == 1;
                if (isFirstConsumer)
                {
                    _resourceCreationCts = new CancellationTokenSource();
                    _resourceCreationException = null;
                    creationToken = _resourceCreationCts.Token;
                }
            }
            try
            {
                if (isFirstConsumer)
                {
                    try
                    {
                        _disposableSharedResource =
                            await _resourceFactory.CreateResourceAsync(settings, creationToken);
                    }
                    catch (Exception e)
                    {
                        _resourceCreationException = e;
                        throw;
                    }
                    finally
                    {
                        // This release runs on success and on failure, so waiting consumers are
                        // let through in both cases.
                        semaphore.Release();
                    }
                }
                else
                {
                    try
                    {
                        await semaphore.WaitAsync(cancellationToken);
                        semaphore.Release();
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception)
                    {
                        semaphore.Release();
                    }
                    if (_resourceCreationException != null)
                        throw new InvalidOperationException("Shared resource creation failed.", _resourceCreationException);
                }
                return _disposableSharedResource;
            }
            finally
            {
                // A cancelled caller gets OperationCanceledException here even if a resource was
                // obtained, and its count increment remains.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        public void RemoveConsumer()
        {
            lock (_consumersLock)
            {
                // Only the last consumer cancels any creation still running, swaps in a new
                // semaphore for the next generation and disposes the resource if one was set.
                if (Interlocked.Decrement(ref _consumersCount) != 0)
                    return;
                _resourceCreationCts.Cancel();
                _createResourceLimitSemaphore.Dispose();
                _createResourceLimitSemaphore = new SemaphoreSlim(0, 1);
                if(_disposableSharedResource != null)
                    _disposableSharedResource.Dispose();
            }
        }
    }
}
