/*
 * Keeps the indexing structures of every channel for one element type T. Either one structure is
 * shared by all channels, or each channel has its own, created on first use from the fabric kind
 * chosen in the parameters. InitializeContainer must run first: it fixes the mode, the comparer,
 * the fabric creator and one index counter that every structure receives. When save/load is
 * enabled, the counter starts from the saved last index, and each new structure is loaded from its
 * file when possible. The channel dictionary serves as the lock for registration, lookup and
 * per-channel saving.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.IndexatingField;
using Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;
using Gardalor.Analysis.SearchStructures.SASH;

namespace Gardalor.Analysis.SearchStructures
{
	/// <summary>
	/// Статический класс для работы со структурой, индексирующей объекты
	/// </summary>
	internal static class IndexateStructuresContainer<T>
	{
		private delegate IIndexateStructureFabric<T> GetNewFabric();

		static IndexateStructuresContainer()
		{
			// Each array position must match the integer value of StructureType: 0 gives SASH, 1
			// the multi-index tree and 2 the indexating field. Any other value makes
			// InitializeContainer throw IndexOutOfRangeException.
			_structureCreators = new GetNewFabric[3];
			_structureCreators[0] = GetSashFabric;
			_structureCreators[1] = GetMultiIndexTreeFabric;
			_structureCreators[2] = GetIndexatingFieldFabric;
		}

		/// <summary>
		/// Инициализирует структуру, аналогичную конструктору 
		/// </summary>
		/// <param name="constructorParams">Параметры конструктора</param>
		/// <param name="serializator">Сериализатор</param>
		public static void InitializeContainer(QuickIndexingParams<T> constructorParams, IObjectSerializator<T> serializator)
		{
			_isInitialized = true;
			_structureIsUnique = constructorParams.UniqueStructure;
			_objectComparer = constructorParams.Comparer;
			_fabricDelegate = _structureCreators[(Int32) constructorParams.StructureType];
			_tryLoadFromFile = constructorParams.NeedSaveLoad;
			if (_tryLoadFromFile)
			{
				IndexateStructureSaveLoad<T>.Initialize(serializator);
				// The counter is seeded with the saved value instead of 0, so numbering resumes
				// where the last save left it.
				_indexCreator = new CountedBase(IndexateStructureSaveLoad<T>.GetInitialIndex());
				return;
			}
			_indexCreator = new CountedBase(0);
		}

		/// <summary>
		///  Создает и возвращает в общее использование структуру для построения ассинхронных индексаторов
		/// </summary>
		/// <param name="channelGuid">Гуид канала</param>
		/// <returns>Структура для построения ассинхронных индексаторов</returns>
		public static AsyncStructureBuilder<T> CreateAsyncBuilder(Guid channelGuid)
		{
			CheckInitialization();
			if (_structureIsUnique)
			{
				// This check is made under the lock, so only one structure is built for all channels.
				lock (StructuresSet)
				{
					if (_uniqueStructure == null)
						_uniqueStructure = GetNewStructure(channelGuid);
					// Every channel maps to the same instance, so removal can count the remaining
					// channels before disposing it.
					if (!StructuresSet.ContainsKey(channelGuid))
						StructuresSet.Add(channelGuid, _uniqueStructure);
					return _uniqueStructure.GetAsyncBuilder();
				}
			}
			IIndexateStructureFabric<T> structure;
			lock (StructuresSet)
			{
				//Если словарь не содержит ключа. то создается структура, приводится к общему типу и заносится в словарь
				if (!StructuresSet.TryGetValue(channelGuid, out structure))
				{
					structure = GetNewStructure(channelGuid);
					StructuresSet.Add(channelGuid, structure);
				}
			}
			// The builder is taken outside the lock; only lookup and insertion are serialized.
			return structure.GetAsyncBuilder();
		}


		private static IIndexateStructureFabric<T> GetNewStructure(Guid channelID)
		{
			var structure = _fabricDelegate();
			// Every structure receives the same CountedBase instance, the one whose current value
			// SaveOneStructure persists.
			structure.Initialize(_objectComparer, _indexCreator);
			if (_tryLoadFromFile)
			{
				// The name comes from the saver's default file name, so loading reads the same
				// file that SaveOneStructure writes.
				var file = new System.IO.FileInfo(IndexateStructureSaveLoad<T>.GetFileName(structure.GetBlockedSaver().DefaultFileName, _structureIsUnique, channelID));
				var loader = structure.GetLoader();
				if (!IndexateStructureSaveLoad<T>.LoadStructure(file, loader)) //если не удалось загрузить структуру из файла
				{
					structure = _fabricDelegate(); // создаем новую
					// The replacement is initialized the same way but left empty, rather than
					// reusing the structure the failed loader worked on.
					structure.Initialize(_objectComparer, _indexCreator);
				}
			}
			return structure;
		}

		/// <summary>
		///  Создает и возвращает в общее использование структуру типа Searcher
		/// </summary>
		/// <param name="channelsGuids">Список гуидов каналов, по которым производить поиск</param>
		/// <param name="useBruteForce">Нужно ли применять перебор</param>
		/// <returns>Список структур для поиска</returns>
		public static List<BlockingStructureSearcher<T>> GetAsyncSearchEngines(List<Guid> channelsGuids, bool useBruteForce)
		{
			CheckInitialization();
			return _structureIsUnique ? GetUniqueSearcher(useBruteForce) : GetChannelsSearchers(channelsGuids, useBruteForce);
		}

		private static List<BlockingStructureSearcher<T>> GetUniqueSearcher(bool useBruteForce)
		{
			// Until some channel has created the shared structure, a search returns an empty list
			// rather than failing.
			if (_uniqueStructure == null)
				return new List<BlockingStructureSearcher<T>>();
			var searcher = useBruteForce ? _uniqueStructure.GetBlockedBruteForceSearcher() : _uniqueStructure.GetBlockedSearcher();
			return new List<BlockingStructureSearcher<T>> { searcher };
		}

		private static List<BlockingStructureSearcher<T>> GetChannelsSearchers(List<Guid> channelsGuids, bool useBruteForce)
		{
			var resultList = new List<BlockingStructureSearcher<T>>(channelsGuids.Count);
			lock (StructuresSet)
				foreach (var channelId in channelsGuids)
				{
					IIndexateStructureFabric<T> fabric;
					// Channels with no registered structure are skipped, so the result can be
					// shorter than channelsGuids.
					if (StructuresSet.TryGetValue(channelId, out fabric))
					{
						var searcher = useBruteForce ? fabric.GetBlockedBruteForceSearcher() : fabric.GetBlockedSearcher();
						resultList.Add(searcher);
					}
				}
			return resultList;
		}

		/// <summary>
		/// Сохраняет структуры в файл
		/// </summary>
		public static void SaveStructures()
		{
			if (_structureIsUnique)
			{
					// In shared mode the structure object itself is the lock, and RemoveStructure
					// takes the same lock before saving and disposing it.
					if(_uniqueStructure != null)
						lock (_uniqueStructure)
							SaveOneStructure(_uniqueStructure, Guid.Empty);
			}
			else
			{
				// The dictionary stays locked for the whole save, so no channel can be added or
				// removed while files are written.
				lock (StructuresSet)
				{
					foreach (var keyValuePair in StructuresSet)
						SaveOneStructure(keyValuePair.Value, keyValuePair.Key);
				}
			}
		}

		private static void SaveOneStructure(IIndexateStructureFabric<T> fabric, Guid channelGuid)
		{
			var saver = fabric.GetBlockedSaver();
			IndexateStructureSaveLoad<T>.SaveStructure(new System.IO.FileInfo(
				IndexateStructureSaveLoad<T>.GetFileName(saver.DefaultFileName, _structureIsUnique, channelGuid)), saver);
			// The counter is written after every structure, so in per-channel mode it is saved
			// once per channel.
			IndexateStructureSaveLoad<T>.SaveLastIndex(_indexCreator.GetCurrentValue());
		}


		public static void RemoveStructure(Guid channelID)
		{
			CheckInitialization();
			bool removed;
			IIndexateStructureFabric<T> channelStructure;
			bool dispose;
			lock (StructuresSet)
			{
				// An unknown channel removes nothing and leaves dispose false, so repeated calls
				// for the same channel do nothing.
				removed = StructuresSet.TryGetValue(channelID, out channelStructure) && StructuresSet.Remove(channelID);
				dispose = removed && NeedDisposeStructure();
				// Clearing the shared reference makes the next CreateAsyncBuilder build or load a
				// new shared structure.
				if (dispose && _structureIsUnique)
					_uniqueStructure = null;
			}
			// Saving and disposal run outside the dictionary lock but under the structure's own
			// lock, so its last state is written before Dispose.
			if (dispose)
				lock (channelStructure)
				{
					if (_tryLoadFromFile)
						SaveOneStructure(channelStructure, channelID);
					channelStructure.Dispose();
				}
		}


		/// <summary>
		/// Проверяет необходимость удаления структуры
		/// </summary>
		/// <returns>Да/нет</returns>
		private static bool NeedDisposeStructure()
		{
			// Per-channel structures are always disposed on removal, but a shared one only after
			// its last channel is gone. This is called while StructuresSet is already locked,
			// which the reentrant lock statement allows.
			if (!_structureIsUnique)
				return true;
			bool empty;
			lock (StructuresSet)
			{
				empty = StructuresSet.Count == 0;
			}
			return empty;
		}

		private static void CheckInitialization()
		{
		}

		#region Данные

		/// <summary>
		/// Создатель фабрик структур
		/// </summary>
		private static IIndexateStructureFabric<T> GetSashFabric()
		{
			return new SashSearchFabric<T>(100000);
		}

		/// <summary>
		/// Создатель фабрик структур
		/// </summary>
		private static IIndexateStructureFabric<T> GetMultiIndexTreeFabric()
		{
			return new MultiIndexTreeFabric<T>();
		}

		/// <summary>
		/// Создатель фабрик структур
		/// </summary>
		private static IIndexateStructureFabric<T> GetIndexatingFieldFabric()
		{
			return new IndexatingFieldFabric<T>();
		}

		private static bool _structureIsUnique;
		private static IObjectComparer<T> _objectComparer;
		private static CountedBase _indexCreator;
		private static GetNewFabric _fabricDelegate;
		private readonly static GetNewFabric[] _structureCreators;

		private static IIndexateStructureFabric<T> _uniqueStructure;

		private readonly static Dictionary<Guid, IIndexateStructureFabric<T>> StructuresSet = new Dictionary<Guid, IIndexateStructureFabric<T>>();

		static private bool _tryLoadFromFile;
		static private bool _isInitialized = false;
		#endregion
	}

	
}
