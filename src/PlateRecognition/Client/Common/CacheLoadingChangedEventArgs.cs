/*
 * Immutable pair of flags, set once in the constructor, telling whether a cache is loading now and
 * whether its loading has completed.
 */
namespace PlateRecognition.Client.Common
{
    internal class CacheLoadingChangedEventArgs
    {
        public CacheLoadingChangedEventArgs(bool isCacheLoading, bool cacheLoadingCompleted)
        {
            IsCacheLoading = isCacheLoading;
            CacheLoadingCompleted = cacheLoadingCompleted;
        }

        public bool CacheLoadingCompleted { get; }
        public bool IsCacheLoading { get; }
    }
}
