/*
 * Base factory that owns one LockState and hands out the components of an index structure
 * configured by a subclass. Initialize must run first and only once: it creates the LockState and
 * then calls InitializeInternal, and the getters return whatever that call assigns to Builder,
 * Searcher, BruteForceSearcher, Saver and Loader. The async builder and the blocking searchers and
 * saver wrap those members around the same LockState, so searching and saving pause background
 * insertion. Each wrapper is created on first request and reused after that.
 */
using System;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.SearchInterfaces
{
    public abstract class IndexateStructureFabricBase<T> : IIndexateStructureFabric<T>, IDisposable
    {
        private bool _isInitialized;
        /// <summary>
        /// Created in Initialize and shared by every wrapper, which is what makes their locked
        /// sections exclude one another.
        /// </summary>
        private LockState _blocker;

        private AsyncStructureBuilder<T> _asyncBuilder;

        private BlockingStructureSearcher<T> _blockedSearcher;
        private BlockingStructureSearcher<T> _blockedBruteForceSearcher;

        private BlockingStructureSaver<T> _blockedSaver;

        protected IIndexStructureBuilder<T> Builder;
        protected ISearchEngine<T> Searcher;
        protected ISearchEngine<T> BruteForceSearcher;
        protected IIndexateStructureSaver<T> Saver;
        protected IIndexateStructureLoader<T> Loader;

        /// <summary>
        /// Инициализация структуры заданным компаратором
        /// </summary>
        protected abstract void InitializeInternal(IObjectComparer<T> objectComparer, CountedBase indexCreator);
        

        #region Интерфейс фабрики

        public IIndexStructureBuilder<T> GetBuilder()
        {
            if (!_isInitialized)
            {
                // NotInitializedUse throws, so every getter fails with an exception until
                // Initialize has run.
                NotInitializedUse();
                return null;
            }
            return Builder;
        }

        public AsyncStructureBuilder<T> GetAsyncBuilder()
        {
            if (!_isInitialized)
            {
                NotInitializedUse();
                return null;
            }
            // The async builder is created once. If its processing thread has ended, for example
            // after Dispose or an error inside Processing, the same instance starts a new thread.
            if (_asyncBuilder == null)
                _asyncBuilder = CreateNewAsyncBuilder();
            else if (!_asyncBuilder.ProcessingActive)
                _asyncBuilder.StartProcessingThread();
            return _asyncBuilder;
        }

        private AsyncStructureBuilder<T> CreateNewAsyncBuilder()
        {
            return new AsyncStructureBuilder<T>(_blocker, Builder);
        }

        public BlockingStructureSearcher<T> GetBlockedSearcher()
        {
            if (!_isInitialized)
            {
                NotInitializedUse();
                return null;
            }
            // Plain and brute-force searchers get separate cached wrappers but share one lock, so
            // a search of either kind blocks the other.
            return _blockedSearcher ?? (_blockedSearcher = CreateNewBlockedSearcher(Searcher));
        }

        public BlockingStructureSearcher<T> GetBlockedBruteForceSearcher()
        {
            if (!_isInitialized)
            {
                NotInitializedUse();
                return null;
            }
            return _blockedBruteForceSearcher ?? (_blockedBruteForceSearcher = CreateNewBlockedSearcher(BruteForceSearcher));
        }

        private BlockingStructureSearcher<T> CreateNewBlockedSearcher(ISearchEngine<T> searcher)
        {
            return new BlockingStructureSearcher<T>(_blocker, searcher);
        }

        public BlockingStructureSaver<T> GetBlockedSaver()
        {
            if (!_isInitialized)
            {
                NotInitializedUse();
                return null;
            }
            return _blockedSaver ?? (_blockedSaver = CreateNewBlockedSaver());
        }

        private BlockingStructureSaver<T> CreateNewBlockedSaver()
        {
            return new BlockingStructureSaver<T>(_blocker, Saver);
        }

        public IIndexateStructureLoader<T> GetLoader()
        {
            if (!_isInitialized)
            {
                NotInitializedUse();
                return null;
            }
            return Loader;
        }

        #endregion

        /// <summary>
        /// Инициализация
        /// </summary>
        public void Initialize(IObjectComparer<T> objectComparer, CountedBase indexCreator)
        {
            // A second call throws before anything is replaced, so the existing LockState and
            // cached wrappers stay in place.
            if (_isInitialized)
                DoubleInitialization();
            _isInitialized = true;
            _blocker = new LockState();
            InitializeInternal(objectComparer, indexCreator);
        }

        #region Обработка ошибок

        private static void DoubleInitialization()
        {
            throw new Exception("Попытка повторной инициализции");
        }

        private static void NotInitializedUse()
        {
            throw new Exception("Попытка использования индексирующей структуры без инициализции");
        }

        #endregion

        /// <summary>
        /// Only the async builder is disposed: it clears its run flag, waits briefly and aborts its
        /// thread if the thread is still alive.
        /// </summary>
        public void Dispose()
        {
            if (_asyncBuilder != null)
                _asyncBuilder.Dispose();
        }
    }
}
