/*
 * Connects the static container for type T to three consumer interfaces: the provider, per-channel
 * builders that push objects, and a searcher across channels. Builders and the searcher first
 * convert an AbstractIndex to a T with the shared extractor and ignore any input it cannot
 * convert. Constructing a provider reinitializes the container's static state for T, so all
 * builders and searchers of that T work on whatever the latest construction set up.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.IndexatingField;
using Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree;
using Gardalor.Analysis.SearchStructures.SASH;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures
{
	/// <summary>
	/// Класс, предоставляющий классы, работающие с асинхронной индексацией и поиском
	/// </summary>
	internal class InterfaceProvider<T> : IIndexStorage
	{
		public InterfaceProvider(QuickIndexingParams<T> indexingParams, IIndexExtractor<T> indexExtractor, IObjectSerializator<T> serializator)
		{
			//инициализируем статическую структуру, содержащую сохранённые и создаваемые структуры
			IndexateStructuresContainer<T>.InitializeContainer(indexingParams, serializator);
			_indexExtractor = indexExtractor;
			// One searcher is created per provider, and every GetIndexSearcher call returns it.
			_indexSearcher = new IndexSearcher<T>(indexExtractor);
		}

		public IObjectIndexQueue GetIndexBuilder(Guid channelID)
		{
			// Each call makes a new constructor, and that constructor creates or loads the
			// channel's structure and registers it.
			return new IndexConstructor<T>(channelID, _indexExtractor);
		}

		public IIndexatingSearcher GetIndexSearcher()
		{
			return _indexSearcher;
		}

		public void SaveStructures()
		{
			IndexateStructuresContainer<T>.SaveStructures();
		}
		public void Destroy(Guid channelID)
		{
			IndexateStructuresContainer<T>.RemoveStructure(channelID);
		}

		private readonly IndexSearcher<T> _indexSearcher;
		private readonly IIndexExtractor<T> _indexExtractor;
	}

	/// <summary>
	/// Класс, предоставляющий возможность конструирования структур, производящих быструю индексацию
	/// </summary>
	internal class IndexConstructor<T> : IObjectIndexQueue
	{
		private readonly IIndexExtractor<T> _indexExtractor;
		private readonly AsyncStructureBuilder<T> _asyncBuilder;

		internal IndexConstructor(Guid channelID, IIndexExtractor<T> indexExtractor)
		{
			_asyncBuilder = IndexateStructuresContainer<T>.CreateAsyncBuilder(channelID);
			_indexExtractor = indexExtractor;
		}

		public void PushObject(AbstractIndex abstractIndex, Guid objectGuid, DateTime timeStamp, Guid channelId)
		{
			bool needBruteForce;
			var specObject = _indexExtractor.GetSpecificObject(abstractIndex, out needBruteForce);
			// Objects the extractor turns into null are dropped silently, and the brute-force flag
			// is not used when building.
			if (specObject == null)
				return;
			_asyncBuilder.PushObject(specObject, objectGuid, timeStamp, channelId);
		}

		public bool TryGetIndexes(ref List<int> quickIndexes, ref Guid objectGuid, ref DateTime timestamp, ref Guid channelId)
		{
			return _asyncBuilder.TryGetIndexes(ref quickIndexes, ref objectGuid, ref timestamp, ref channelId);
		}
	}

	/// <summary>
	/// Класс, предоставляющий возможность определения схожих объектов
	/// </summary>
	internal class IndexSearcher<T> : IIndexatingSearcher
	{
		private readonly IIndexExtractor<T> _indexExtractor;

		internal IndexSearcher(IIndexExtractor<T> indexExtractor)
		{
			_indexExtractor = indexExtractor;
		}

		public List<int> FindSimilarObjectsIndexes(AbstractIndex abstractIndex, List<Guid> searchChannels)
		{
			bool needBruteForce;
			var specObject = _indexExtractor.GetSpecificObject(abstractIndex, out needBruteForce);
			if (specObject == null)
				return new List<int>();

			// The brute-force flag from extraction decides whether each structure's plain or
			// brute-force searcher is used.
			var asyncEngines = IndexateStructuresContainer<T>.GetAsyncSearchEngines(searchChannels, needBruteForce);
			var outList = new List<int>();
			foreach (var engine in asyncEngines)
			{
				var channelIndexes = engine.FindSimilarObjectsIndexes(specObject);
				// Results from all channels are joined in engine order, and duplicates are not
				// merged.
				outList.AddRange(channelIndexes);
			}
			return outList;
		}
	}
}
