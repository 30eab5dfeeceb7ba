/*
 * Static entry point that builds one index provider for one of two index element types, each with
 * its own extractor and serializer, and then delegates channel builders, the searcher and channel
 * teardown to it. Each Initialize call replaces the provider and restarts the save timer.
 * Initialize must run before any other member, because the provider field is set only there.
 */
using System;
using Gardalor.Analysis.SearchStructures;

public static class SearchIndexFacade
{
	private static IIndexStorage _interfaceProvider;
	private static System.Threading.Timer _saveTimer;
	/// <summary>
	/// One hour, used as both the first delay and the period of the save timer.
	/// </summary>
	private static readonly TimeSpan SaveInterval = new TimeSpan(1, 0, 0);

	public static void Initialize(QuickIndexingParams<ObjectIndex> indexingParams)
	{
		BeforeInitialize();
		_interfaceProvider = 
			new InterfaceProvider<ObjectIndex>(indexingParams, new ObjectExtractor(), new ClassifiedObjectSerializer());
		StartSaveTimer(indexingParams.NeedSaveLoad);
	}

	public static void Initialize(QuickIndexingParams<MacroscopIndex> indexingParams)
	{
		BeforeInitialize();
		_interfaceProvider =
			new InterfaceProvider<MacroscopIndex>(indexingParams, new DrawnObjectExtractor(), new IndexEntrySerializer());
		StartSaveTimer(indexingParams.NeedSaveLoad);
	}

	static void BeforeInitialize()
	{ }

	static void StartSaveTimer(bool needSaveLoad)
	{
		// Disposing the previous timer stops a re-initialization from leaving two timers saving at
		// once.
		if (_saveTimer != null)
			_saveTimer.Dispose();
		_saveTimer = null;
		if (needSaveLoad)
			_saveTimer = new System.Threading.Timer(OnSaveTimer, null, SaveInterval, SaveInterval);
	}

	public static IObjectIndexQueue GetIndexBuilder(Guid channelId)
	{
		return _interfaceProvider.GetIndexBuilder(channelId);
	}

	/// <summary>The facade as one object, for the analysis service's factory.</summary>
	public static SearchIndexProvider GetInstance()
	{
		return Instance;
	}

	static readonly SearchIndexProvider Instance = new SearchIndexProvider();

	public static IIndexatingSearcher GetIndexSearcher()
	{
		return _interfaceProvider.GetIndexSearcher();
	}

	/// <summary>
	/// Runs on a thread-pool thread at each interval and saves every structure of the current
	/// provider.
	/// </summary>
	static void OnSaveTimer(object state)
	{
		_interfaceProvider.SaveStructures();
	}

	public static void Destroy(System.Guid channelId)
	{
		_interfaceProvider.Destroy(channelId);
	}
}
