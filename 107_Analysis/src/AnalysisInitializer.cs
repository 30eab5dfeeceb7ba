/*
 * Runs the analysis setup at most once successfully: Initialize guards with a lock and two flags,
 * then runs InitService either on a new background thread or on the caller's thread.
 * InitializationRun logs the start and the elapsed time, and it logs any exception instead of
 * rethrowing it. IsInitialized reports true only after every InitService step has returned.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.SearchStructures;

/// <summary> Выполняет однократную инициализацию параметров анализа и поискового индекса </summary>
public static class AnalysisInitializer
{
    private static bool _service_inited;
    private static bool _init_running;
    private static readonly object lock_obj = new object();

    public static void Initialize(bool async)
    {
        if (_service_inited)
            return;

        // The lock covers only starting the run, not the run itself when async; a run already in
        // progress or finished makes later calls return without starting another.
        lock (lock_obj)
        {
            if (_service_inited || _init_running)
                return;
            _init_running = true;
            try
            {
                // In synchronous mode the finally block locks lock_obj again on the same thread;
                // Monitor locks are reentrant, so this does not deadlock. The finally clears
                // _init_running even when InitService throws, so a later call can retry.
                InitializationRunSync(() => { try { InitService(); } finally { lock (lock_obj) { _init_running = false; } } }, "Analysis", async);
            }
            catch (Exception e)
            {
                // Reached only if starting the run itself throws, since InitializationRun catches
                // exceptions from InitService and from logging.
                _init_running = false;
                ErrorLogger.LogException(e, "Не удалось инициализировать параметры системы интерактивного поиска");
            }
        }
    }

    /// <summary> Значение, указывающее на то, что сервис инициализирован </summary>
    public static bool IsInitialized
    {
        get { return _service_inited; }
    }

    private static void InitializationRunSync(System.Action initAction, string name, bool async)
    {
        ThreadStart del = new ThreadStart(() => InitializationRun(initAction, name));
        // With async the method returns as soon as the thread starts, and the background thread
        // does not keep the process alive.
        if (async)
            new System.Threading.Thread(del) { IsBackground = true }.Start();
        else
            del();
    }

    private static void InitializationRun(System.Action initAction, string name)
    {
        try
        {
            ErrorLogger.LogMessage("Initializing... " + name);

            var clock = System.Diagnostics.Stopwatch.StartNew();

            initAction();

            clock.Stop();
            ErrorLogger.LogMessage(name + ": Initialization complete in " + clock.Elapsed.ToString("G"));
        }
        catch (Exception e)
        {
            ErrorLogger.LogException(e, "Не удалось выполнить инициализацию: " + name);
        }
    }

    private static void InitService()
    {
        ColorFlagsProvider.Init();
        ClassifierParameters.Init();
        GMMGeneratorImpl.Init();

        ColorSetup.Configure();
        PartScoreBase.InitializeScales(IndexComparisonParams.Load());
        SearchIndexFacade.Initialize(CreateIndexingParams());

        // Set last, so a throw in any earlier step leaves the service marked uninitialized.
        _service_inited = true;
    }

    private static QuickIndexingParams<MacroscopIndex> CreateIndexingParams()
    {
        return new QuickIndexingParams<MacroscopIndex>
        {
            UniqueStructure = true,
            Comparer = new DrawableObjectComparer(),
            StructureType = IndexateStructureType.Sash,
            NeedSaveLoad = true
        };
    }
}
