/*
 * Keeps up to a fixed number of items in a levelled graph for approximate range search under the
 * comparer's distance. Item 0 is the root, each further level holds twice as many items as the one
 * above, and every item keeps a list of its closest children on the next level. AddElement stores
 * an item at the next internal number, descends from the root to find its nearest parents on the
 * last complete level, links it as their child and trims over-full child lists. FindMostInRange
 * and FindIndexes descend the same child links and return in-range items sorted by distance, while
 * CheckSashAndGetIndexes adds a short-lived cache and inserts the query only when nothing is near.
 * All searches share one query, one memo of distances to it and reused result and scratch arrays,
 * so each call overwrites the previous results; SaveToFile and Build write and read counters,
 * child links and serialized items as text lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.SASH
{
  public class Sash<T>
  {
    /// <summary>
    /// Upper bound on how many search hits CheckSashAndGetIndexes returns; the hits are sorted by
    /// distance, so these are the closest ones.
    /// </summary>
    private const int MaxAppropriateIndexesCount = 4;
    /// <summary>
    /// Capacity of _cacheElements; once it is full, AddNewElementInCache adds nothing until entries
    /// expire.
    /// </summary>
    private const int MaxCacheElements = 20;
    /// <summary>
    /// A cached entry is dropped when more than two seconds have passed since it was created or
    /// last matched a query.
    /// </summary>
    private static readonly TimeSpan TimeThresholdRemoveFromCache = new TimeSpan(0, 0, 0, 2);
    /// <summary>
    /// Stored items by internal number in insertion order; length is _size and slots at or past
    /// _numElements hold default values.
    /// </summary>
    private T[] _data;
    private int _size;
    /// <summary>
    /// A new item links to at most _maxParents parents and a parent keeps at most _maxChildren
    /// children, four times _maxParents; ReserveStorage raises _maxParents to at least 3.
    /// </summary>
    private int _maxParents;
    private int _maxChildren;

    /// <summary>
    /// Maps internal numbers to external ones; ReserveStorage fills it with the identity and Build
    /// overwrites it from the file. ComputeDistFromQuery reads _data through it and
    /// GetResultIndices reports results through it.
    /// </summary>
    private int[] _internToExternMapping;

    /// <summary>
    /// Number of levels built so far, counting the one being filled: 0 when empty, 1 after the
    /// root, 2 after the first item.
    /// </summary>
    private int _levels;

    private int[] _sampleSizeList;
    /// <summary>
    /// Parent lists exist only during AddElement: they hold the new item's candidate parents and
    /// are cleared right after linking, after which _parentLSizeList counts the parents that kept
    /// the item.
    /// </summary>
    private int[][] _parentIndexLList;
    private double[][] _parentDistLList;
    private int[] _parentLSizeList;
    /// <summary>
    /// Child arrays get _maxChildren + 1 slots because an insertion adds at most one child to a
    /// parent before AddElement trims the list back to _maxChildren. Child distance arrays are kept
    /// only while children may still be trimmed.
    /// </summary>
    private int[][] _childIndexLList;
    private double[][] _childDistLList;
    private int[] _childLSizeList;

    private T _query;
    /// <summary>
    /// Memo of distances to _query, with -1 meaning not yet computed; _storedDistIndexList records
    /// which entries were filled so SetNewQuery resets only those, and _numDistComps counts
    /// comparer calls.
    /// </summary>
    private double[] _distFromQueryList;
    private int[] _storedDistIndexList;
    private int _numStoredDists;
    private ulong _numDistComps;

    private int[] _levelQuotaList;
    /// <summary>
    /// Result of the last search or parent lookup as internal numbers and distances, with
    /// _queryResultSize valid entries; every search overwrites it.
    /// </summary>
    private int[] _queryResultIndexList;
    private double[] _queryResultDistList;
    private int _queryResultSize;

    /// <summary>
    /// Work lists for the children gathered from one level during a search.
    /// </summary>
    private int[] _scratchIndexList;
    private double[] _scratchDistList;
    private int _scratchListSize;
    private int _verbosity;
    private int _numOrphans;

    /// <summary>
    /// Fixed seed, so pivot choices and tie orders in PartialQuickSort repeat for the same sequence
    /// of calls.
    /// </summary>
    private readonly Random _randObj;
    private int _numElements;
    /// <summary>
    /// Internal numbers from _curMinLevelElement up to but excluding _curMaxLevelElement form the
    /// level being filled, and _curLevelCapacity is its size; after seven items the level spans 7
    /// to 15 with capacity 8.
    /// </summary>
    private int _curMinLevelElement;
    private int _curMaxLevelElement;
    private int _curLevelCapacity;
    private int _levelGrothFactor;
    private bool _isReserveStorage;

    /// <summary>
    /// Tolerance for the -1 sentinel check and for treating two distances as equal in
    /// PartialQuickSort.
    /// </summary>
    private readonly double _epsilon;
    private IObjectSerializator<T> _serializator;

    private IObjectComparer<T> _comparer;

    /// <summary>
    /// Number of live entries at the front of _cacheElements.
    /// </summary>
    private int _cacheCounter;
    private bool _isCachingLastIndexes;
    /// <summary>
    /// Time of the latest cache lookup; AddNewElementInCache stamps new entries with it.
    /// </summary>
    private DateTime _curTime;

    /// <summary>
    /// Distance below which CheckSashAndGetIndexes treats a stored item or cache entry as a match;
    /// the constructor sets it to 1.2 times SimilarValue, e.g. 0.6 for 0.5.
    /// </summary>
    public double ThresholdJoin;
    private readonly CacheIndexElement<T>[] _cacheElements;

    /// <summary>
    /// Allocates every per-item array up front for size items with four parents and sixteen
    /// children per item. Level bounds start one element wide, so the first AddElement makes item 0
    /// the root.
    /// </summary>
    public Sash(IObjectComparer<T> comparer, int size)
    {
      _comparer = comparer;
      _size = size;
      _maxParents = 4;
      _maxChildren = 4 * _maxParents;
      _levels = 0;

      _query = default(T);
      _numStoredDists = 0;
      _numDistComps = 0;
      _queryResultSize = 0;
      _scratchListSize = 0;
      _verbosity = 0;
      _numOrphans = 0;

      _numElements = 0;
      _curMinLevelElement = 0;
      _curMaxLevelElement = 1;
      _curLevelCapacity = 1;
      _randObj = new Random(314159);
      _isReserveStorage = false;

      _epsilon = Math.Pow(10, -12);
      // ReserveStorage reads _levelGrothFactor to count levels, so it has to be set before that
      // call.
      _levelGrothFactor = 2;

      ReserveStorage(_size, _maxParents);
      _data = new T[_size];
      _isReserveStorage = true;

      _cacheElements = new CacheIndexElement<T>[MaxCacheElements];
      ThresholdJoin = 1.2 * comparer.SimilarValue;
    }

    /// <summary>
    /// Setting Size changes only the counter; the arrays keep the length allocated earlier.
    /// </summary>
    public int Size
    {
      get => _size;
      set => _size = value;
    }

    public IObjectComparer<T> Comparer
    {
      get => _comparer;
      set => _comparer = value;
    }

    /// <summary>
    /// Returns the internal array itself, not a copy; entries past LastElementNum are default
    /// values.
    /// </summary>
    public T[] GetData() => _data;

    /// <summary>
    /// Evaluates to -1 when nothing is stored.
    /// </summary>
    public int LastElementNum => _numElements - 1;

    /// <summary>
    /// Restores what SaveToFile wrote: a header of eleven space-separated counters, then two lines
    /// per element (number, external index, child count and parent count, then its child numbers),
    /// then one serialized item per line. Returns false on a count or order mismatch, when the
    /// saved size differs from numItems, or when input ends early; malformed numbers make int.Parse
    /// throw. Disposing the reader also closes the stream.
    /// </summary>
    public bool Build(Stream file, int numItems)
    {
      if (numItems <= 0) return false;
      using (TextReader reader = new StreamReader(file))
      {
        var line = reader.ReadLine();
        if (line == null) return false;
        var parametrs = line.Split(' ');
        if (parametrs.Length != 11) return false;
        var size = int.Parse(parametrs[0]);
        var levels = int.Parse(parametrs[1]);
        var maxParents = int.Parse(parametrs[2]);
        var numOrphans = int.Parse(parametrs[3]);
        var isReserveStorage = bool.Parse(parametrs[4]);
        var numElements = int.Parse(parametrs[5]);
        var verbosity = int.Parse(parametrs[6]);
        var levelGrothFactor = int.Parse(parametrs[7]);
        var curLevelCapacity = int.Parse(parametrs[8]);
        var curMinLevelElement = int.Parse(parametrs[9]);
        var curMaxLevelElement = int.Parse(parametrs[10]);

        if (size != numItems) return false;
        // ReserveStorage resets all link arrays and sets _levels to 0, so the saved counters are
        // applied after it.
        ReserveStorage(size, maxParents);
        _levels = levels;
        _numOrphans = numOrphans;
        _isReserveStorage = isReserveStorage;
        _numElements = numElements;
        _verbosity = verbosity;
        _levelGrothFactor = levelGrothFactor;
        _curLevelCapacity = curLevelCapacity;
        _curMinLevelElement = curMinLevelElement;

        _curMaxLevelElement = curMaxLevelElement;

        for (var i = 0; i < numElements; i++)
        {
          line = reader.ReadLine();
          if (line == null) return false;
          parametrs = line.Split(' ');
          if (parametrs.Length != 4) return false;
          var nodeId = int.Parse(parametrs[0]);
          var index = int.Parse(parametrs[1]);
          var childLSize = int.Parse(parametrs[2]);
          // The saved parent count is parsed but discarded; parent counts stay at 0 after loading.
          int.Parse(parametrs[3]);
          if (childLSize > _maxChildren) return false;
          if (nodeId != i) return false;
          _internToExternMapping[i] = index;
          // Elements without children keep a null child array.
          var childIndex = childLSize > 0 ? new int[_maxChildren + 1] : null;
          line = reader.ReadLine();
          if (line == null) return false;
          parametrs = line.Split(' ');
          // SaveToFile ends every child number with a space, so Split yields one trailing empty
          // part; for two children the line "5 9 " splits into three parts.
          if (parametrs.Length != childLSize + 1) return false;
          for (var j = 0; j < childLSize; j++)
            if (childIndex != null)
            {
              childIndex[j] = int.Parse(parametrs[j]);
            }
          // Only child links are restored; child distance lists stay null.
          _childIndexLList[i] = childIndex;
          _childLSizeList[i] = childLSize;
        }

        if (_data == null) _data = new T[_size];
        for (var i = 0; i < numElements; i++)
        {
          line = reader.ReadLine();
          // Without a serializer the item lines are read and skipped, leaving _data as it was.
          if (_serializator != null)
          {
            var el = _serializator.GetDeserializedObject(line);
            _data[i] = el;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Returns internal numbers of stored items close to query, adding query when none is close.
    /// Cache hits are returned as they are and may exceed MaxAppropriateIndexesCount; otherwise up
    /// to four closest items below ThresholdJoin are returned. When nothing matches, the new item's
    /// number comes back as a one-element list and monitor is advanced; the result is null when the
    /// structure is full.
    /// </summary>
    public List<int> CheckSashAndGetIndexes(T query, CountedBase monitor)
    {
      List<int> result = new List<int>();
      var limit = ThresholdJoin;
      if (_isCachingLastIndexes)
      {
        CheckSimilarEmelentInCache(query, limit, result);
      }
      if (result.Count > 0)
      {
        return result;
      }
      // Sample rate 0 searches every level and scale factor 1 keeps the default number of extra
      // candidates per level; results are sorted by distance, so GetRange keeps the closest.
      List<int> tryResult = FindIndexes(query, ThresholdJoin, 0, 1);
      var numIndexes = Math.Min(MaxAppropriateIndexesCount, tryResult.Count);
      if (numIndexes == 0)
      {
        result = AddElement(query);
        monitor?.NextValue();

        if (_isCachingLastIndexes && result != null)
        {
          // _curTime was set by the cache lookup earlier in this call, since both run only when
          // caching is on.
          AddNewElementInCache(_curTime, query, result[0]);
        }
      }
      else
      {
        result = tryResult.GetRange(0, numIndexes);
      }
      return result;
    }

    /// <summary>
    /// Stores element at the next internal number and links it into the levels; returns that number
    /// in a one-element list, or null when all _size slots are used. Item 0 becomes the root, the
    /// next two go straight under it, and later items get parents through DoFindParents and the
    /// orphan fallback below.
    /// </summary>
    public List<int> AddElement(T element)
    {
      if (!_isReserveStorage)
      {
        ReserveStorage(_size, _maxParents);
        _data = new T[_size];
        _isReserveStorage = true;
      }
      if (_numElements >= _size) return null;

      _data[_numElements] = element;

      _numElements++;

      // First item is the root; UpdateMinMaxLevelNum then marks numbers 1 and 2 as the next level.
      if (_numElements == 1)
      {
        _levels = 0;
        _parentLSizeList[_levels] = 0;
        _parentIndexLList[_levels] = null;
        _childLSizeList[_levels] = 0;
        _childIndexLList[_levels] = new int[_maxChildren + 1];
        UpdateMinMaxLevelNum();
        return new List<int>() {0};
      }

      // With growth factor 2 this covers items 1 and 2, linked under the root without a search:
      // number 1 at child slot 0, number 2 at slot 1, and filling that level advances the bounds.
      if (_numElements <= (1 + _levelGrothFactor))
      {
        _childIndexLList[_numElements - 1] = new int[_maxChildren + 1];
        _childDistLList[_numElements - 1] = new double[_maxChildren + 1];
        _childLSizeList[_numElements - 1] = 0;
        _childLSizeList[0] = _numElements - 1;
        if (_childIndexLList[0] == null)
        {
          _childIndexLList[0] = new int[_maxChildren + 1];
        }
        _childIndexLList[0][_numElements - 2] = _numElements - 1;

        if (_numElements == _curMaxLevelElement)
          UpdateMinMaxLevelNum();

        return new List<int>() {_numElements - 1};
      }

      // The new item is not yet anyone's child, so the parent search cannot return the item
      // itself.
      SetNewQuery(_data[_numElements - 1]);
      DoFindParents(_maxParents);

      // First we add the parents of the new item
      var parentNum = _numElements - 1;
      _parentLSizeList[parentNum] = _queryResultSize;
      _parentIndexLList[parentNum] = new int[_maxParents];
      _parentDistLList[parentNum] = new double[_maxParents];
      for (int i = 0; i < _queryResultSize; i++)
      {
        _parentIndexLList[parentNum][i] = _queryResultIndexList[i];
        _parentDistLList[parentNum][i] = _queryResultDistList[i];
      }

      // now add the new item as a child of its parents
      for (int i = _parentLSizeList[parentNum] - 1; i >= 0; i--)
      {
        var index = _parentIndexLList[parentNum][i];
        var curLSize = _childLSizeList[index];
        if (_childIndexLList[index] == null)
        {
          _childIndexLList[index] = new int[_maxChildren + 1];
        }

        _childIndexLList[index][
          curLSize] = parentNum; // since shorter lists appear before longer, the stored indices will be in increasing order
        if (_childDistLList[index] == null)
        {
          _childDistLList[index] = new double[_maxChildren + 1];
        }

        _childDistLList[index][curLSize] = _parentDistLList[parentNum][i];
        _childLSizeList[index]++;
      }

      // The parent list is needed only to fill child lists, so it is dropped;
      // _parentLSizeList[parentNum] restarts at 0 and the loop below counts the parents that keep
      // the item after trimming.
      if (_parentLSizeList[parentNum] > 0)
      {
        _parentIndexLList[parentNum] = null;
        _parentDistLList[parentNum] = null;
        _parentLSizeList[parentNum] = 0;
      }

      // now we trim children lists of elements behind the new element
      var firstChildLevelIndex = _curMinLevelElement - _curLevelCapacity / _levelGrothFactor;
      for (var item = firstChildLevelIndex; item < _curMinLevelElement; item++)
      {
        // A list over _maxChildren keeps only its closest children, chosen by PartialQuickSort;
        // children dropped here are not counted as having this parent.
        if (_childLSizeList[item] > _maxChildren)
        {
          if (_childDistLList != null)
          {
            var distances = _childDistLList[item];
            var indices = _childIndexLList[item];
            _childDistLList[item] = new double[_maxChildren + 1];
            _childIndexLList[item] = new int[_maxChildren + 1];
            _childLSizeList[item] = PartialQuickSort(_maxChildren, ref distances, ref indices, 0, _childLSizeList[item] - 1);
            for (var i = _childLSizeList[item] - 1; i >= 0; i--)
            {
              var index = indices[i];
              _childDistLList[item][i] = distances[i];
              _childIndexLList[item][i] = index;
              // For the new item this count, started from 0 above, tells whether any parent kept
              // it after trimming.
              _parentLSizeList[index]++;
            }
          }
        }
        else
        {
          for (var i = _childLSizeList[item] - 1; i >= 0; i--)
          {
            _parentLSizeList[_childIndexLList[item][i]]++;
          }
        }
      }

      // If every parent trimmed the new item away, it is an orphan: searches with howMany 8, 16,
      // 32 and so on (for four parents), up to the element count, look for the nearest
      // previous-level candidate whose child list has room, and the item becomes its child. If
      // none is found it stays without a parent and root-down searches cannot reach it.
      if (_parentLSizeList[parentNum] == 0)
      {
        _numOrphans++;
        var l = true;
        for (int i = 2 * _maxParents; l && i <= _numElements; i *= 2)
        {
          SetNewQuery(_data[parentNum]);
          DoFindParents(i);
          for (int j = 0; j < _queryResultSize; j++)
          {
            var index = _queryResultIndexList[j];
            if (_childLSizeList[index] < _maxChildren)
            {
              // A candidate whose distance list is null gets a fresh index array, with its
              // existing children copied, before its distance list is recreated.
              if (_childDistLList != null && _childDistLList[index] == null)
              {
                var oldChildIndexList = _childIndexLList[index];
                _childIndexLList[index] = new int[_maxChildren + 1];
                for (int k = _childLSizeList[index] - 1; k >= 0; k--)
                {
                  _childIndexLList[index][k] = oldChildIndexList[k];
                }
              }

              if (_childDistLList != null)
              {
                if (_childDistLList[index] == null) _childDistLList[index] = new double[_maxChildren + 1];
                _childDistLList[index][_childLSizeList[index]] = _queryResultDistList[j];
              }
              _childIndexLList[index][_childLSizeList[index]] = parentNum;
              _childLSizeList[index]++;
              l = false;
              break;
            }
          }
        }
      }

      // The current level is full: the previous level's child lists are no longer trimmed, so
      // their distance lists are released before the bounds move to the next level.
      if (_numElements == _curMaxLevelElement)
      {
        for (var item = firstChildLevelIndex; item < _curMinLevelElement; item++)
        {
          if (_childDistLList != null)
          {
            _childDistLList[item] = null;
          }
        }

        UpdateMinMaxLevelNum();
      }

      return new List<int> {_numElements - 1};
    }

    /// <summary>
    /// Runs a range search and returns the external numbers of items with distance below limit,
    /// closest first; the buffer has _size slots, which holds any result the search can produce.
    /// </summary>
    public List<int> FindIndexes(T query, double limit, int sampleRate, double scaleFactor)
    {
      var numIndexes = _size;
      var resIndices = new int[numIndexes];
      FindMostInRange(query, limit, sampleRate, scaleFactor);
      GetResultIndices(ref resIndices, numIndexes);
      var numFound = GetResultNumFound();
      var result = new List<int>();
      for (int i = 0; i < numFound; i++)
      {
        result.Add(resIndices[i]);
      }

      return result;
    }

    /// <summary>
    /// Checks every stored item with one comparer call each; unlike the level search it includes
    /// distances equal to limit and returns internal numbers in insertion order.
    /// </summary>
    public List<int> FindIndexesThrowAllElements(double limit, T query)
    {
      var result = new List<int>();
      for (int i = 0; i < _numElements; i++)
      {
        if (_comparer.GetDistance(_data[i], query) <= limit)
          result.Add(i);
      }
      return result;
    }

    public void SetCachingLastIndexes(bool needToCacheLastIndexes)
    {
      _isCachingLastIndexes = needToCacheLastIndexes;
    }

    public void SetSerializator(IObjectSerializator<T> serializator)
    {
      _serializator = serializator;
    }

    /// <summary>
    /// Clears the previous result and comparison count and runs the level search for query; invalid
    /// arguments are only logged and the search still runs. Results are then read with
    /// GetResultIndices and GetResultDists.
    /// </summary>
    public int FindMostInRange(T query, double limit, int sampleRate, double scaleFactor)
    {
      _queryResultSize = 0;
      _numDistComps = 0;
      if (_size <= 0 || query == null || limit < 0 || sampleRate < 0 || scaleFactor <= 0)
      {
        ErrorLogger.LogError("ERROR SASH from findMostInRange: invalid argument(s).");
      }

      SetNewQuery(query);
      return DoFindMostInRange(limit, sampleRate, scaleFactor);
    }

    /// <summary>
    /// Copies distances of the last result in the same order as GetResultIndices; returns 0 without
    /// copying when result is null or capacity is below the result count.
    /// </summary>
    public int GetResultDists(ref double[] result, int capacity)
    {
      if (result == null || capacity < _queryResultSize)
      {
        ErrorLogger.LogError("ERROR SASH from getResultDists: result list capacity is too small. ");
        return 0;
      }

      for (int i = 0; i < _queryResultSize; i++)
      {
        result[i] = _queryResultDistList[i];
      }

      return _queryResultSize;
    }

    /// <summary>
    /// Comparer calls since the last FindMostInRange; parent searches during insertion also add to
    /// it.
    /// </summary>
    public ulong GetResultDistComps()
    {
      return _numDistComps;
    }

    /// <summary>
    /// Reports results as external numbers through _internToExternMapping, while
    /// _queryResultIndexList holds internal ones.
    /// </summary>
    public int GetResultIndices(ref int[] result, int capacity)
    {
      if (result == null || capacity < _queryResultSize)
      {
        ErrorLogger.LogError("ERROR SASH from getResultIndices): result list capacity is too small.");
        return 0;
      }

      for (int i = 0; i < _queryResultSize; i++)
      {
        result[i] = _internToExternMapping[_queryResultIndexList[i]];
      }

      return _queryResultSize;
    }

    public int GetResultNumFound()
    {
      return _queryResultSize;
    }

    /// <summary>
    /// Writes the layout Build reads back, building it in memory first, so nothing is written when
    /// an item fails to serialize (returns -1). Returns 0 when _size is not positive and _size on
    /// success. A serializer must be set when any element is stored, and disposing the writer
    /// closes saveStream.
    /// </summary>
    public int SaveToFile(Stream saveStream)
    {
      if (_size <= 0)
      {
        return 0;
      }

      var outString = new System.Text.StringBuilder();
      outString.Append(_size);
      outString.Append(" ");
      outString.Append(_levels);
      outString.Append(" ");
      outString.Append(_maxParents);
      outString.Append(" ");
      outString.Append(_numOrphans);
      outString.Append(" ");
      // bool is written as True or False, which bool.Parse in Build accepts.
      outString.Append(_isReserveStorage);
      outString.Append(" ");
      outString.Append(_numElements);
      outString.Append(" ");
      outString.Append(_verbosity);
      outString.Append(" ");
      outString.Append(_levelGrothFactor);
      outString.Append(" ");
      outString.Append(_curLevelCapacity);
      outString.Append(" ");
      outString.Append(_curMinLevelElement);
      outString.Append(" ");
      outString.Append(_curMaxLevelElement);
      outString.Append(Environment.NewLine);
      for (int i = 0; i < _numElements; i++)
      {
        var childNum = _childLSizeList[i];
        var parentNum = _parentLSizeList[i];
        outString.Append(i);
        outString.Append(" ");
        outString.Append(_internToExternMapping[i]);
        outString.Append(" ");
        outString.Append(childNum);
        outString.Append(" ");
        outString.Append(parentNum);
        outString.Append(Environment.NewLine);
        // Each child number is followed by a space, giving the trailing empty part Build expects.
        for (int j = 0; j < childNum; j++)
        {
          if (_childIndexLList[i] != null)
          {
            outString.Append(_childIndexLList[i][j]);
            outString.Append(" ");
          }
        }

        outString.Append(Environment.NewLine);
      }

      for (int i = 0; i < _numElements; i++)
      {
        var serializeStr = _serializator.GetObjectString(_data[i]);
        if (serializeStr == null) return -1;
        outString.Append(serializeStr);
        outString.Append(Environment.NewLine);
      }

      using (var streamWriter = new StreamWriter(saveStream))
      {
        streamWriter.Write(outString.ToString());
        streamWriter.Close();
      }

      return _size;
    }

    /// <summary>
    /// Returns the distance from the current query to an internal item, calling the comparer at
    /// most once per item per query and recording the index so SetNewQuery can reset it; -1 is
    /// returned for an out-of-range argument.
    /// </summary>
    private double ComputeDistFromQuery(int itemIndex)
    {
      if (itemIndex < 0 || itemIndex >= _size)
      {
        ErrorLogger.LogError($"SASH: Ошибка в ComputeDistFromQuery: itemIndex = {itemIndex}");
        return -1;
      }

      if (_numStoredDists < 0 || _numStoredDists > _size)
      {
        ErrorLogger.LogError($"SASH: Ошибка в ComputeDistFromQuery: _numStoredDists = {_numStoredDists}");
        return -1;
      }

      if (Math.Abs(_distFromQueryList[itemIndex] - (-1)) < _epsilon)
      {
        _distFromQueryList[itemIndex] =
          _comparer.GetDistance(_data[_internToExternMapping[itemIndex]], _query);
        _storedDistIndexList[_numStoredDists] = itemIndex;
        _numStoredDists++;
        _numDistComps++;
      }
      return _distFromQueryList[itemIndex];
    }

    /// <summary>
    /// Descends from the root one level per pass: each pass gathers the children of the current
    /// frontier, sorts them, appends those below limit to the result and also keeps the nearest
    /// extra children so the next frontier is not too small. Extras sit past activeLevelNext and
    /// are overwritten by the next pass's in-range items, so the final sort covers in-range items
    /// only.
    /// </summary>
    private int DoFindMostInRange(double limit, int sampleRate, double scaleFactor)
    {
      int minScratchThreshold = 0;
      // prevActiveLevel through activeLevel is the frontier to expand in the result lists;
      // activeLevelNext is one past the last in-range item.
      int prevActiveLevel = 0;
      int activeLevel = 0;
      int activeLevelNext = 0;
      for (int i = 0; i < _size; i++)
      {
        _queryResultDistList[i] = -1.0;
        _queryResultIndexList[i] = -1;
      }

      _scratchListSize = -1;
      for (int i = 0; i < _scratchListSize; i++)
      {
        _scratchIndexList[i] = -1;
        _scratchDistList[i] = (1.0);
      }

      // With one stored item or a capacity of one, only the root is checked.
      if (_size == 1 || _numElements == 1)
      {
        _queryResultDistList[0] = ComputeDistFromQuery(0);
        _queryResultIndexList[0] = 0;
        _queryResultSize = _queryResultDistList[0] < limit ? 1 : 0;
        return _queryResultSize;
      }

      // must find at least minScratchThreshold from every level as we search down
      minScratchThreshold = (int) (_maxParents * _maxChildren * 0.5f * scaleFactor + 0.5);

      // check if there's at least something stored in the index
      if (_data[_internToExternMapping[0]] == null)
      {
        return 0;
      }

      // insert the root of the tree
      _queryResultDistList[0] = ComputeDistFromQuery(0);
      _queryResultIndexList[0] = 0;
      _queryResultSize = 1;
      // If the root is out of range, activeLevelNext is 0 and the first in-range child overwrites
      // the root's slot after the root has been expanded.
      activeLevelNext = _queryResultDistList[0] < limit ? 1 : 0;

      // Runs _levels - sampleRate passes: sample rate 0 reaches the level being filled, and each
      // unit more stops one level higher.
      for (int levelNum = _levels - 1; levelNum >= sampleRate; levelNum--)
      {
        _scratchListSize = 0;
        int numFound;
        int thresh;
        for (int i = prevActiveLevel; i <= activeLevel; i++)
        {
          if (i < 0 || i >= _size)
          {
            ErrorLogger.LogError($"SASH: Ошибка в индексе activeLevel: i = {i}");
            continue;
          }
          var nodeIndex = _queryResultIndexList[i];
          if (nodeIndex < 0 || nodeIndex >= _size)
          {
            ErrorLogger.LogError($"SASH: Ошибка в индексе nodeIndex = {nodeIndex}");
            continue;
          }
          var numChildren = _childLSizeList[nodeIndex];
          if (numChildren >= (_maxChildren + 1))
          {
            ErrorLogger.LogError($"SASH: Ошибка в индексе numChildren = {numChildren}");
            continue;
          }

          for (int j = 0; j < numChildren; j++)
          {
            if (_scratchListSize < 0 || _scratchListSize >= _scratchIndexList.Length)
            {
              ErrorLogger.LogError($"SASH: Ошибка в индексе _scratchListSize = {_scratchListSize}");
              break;
            }
            _scratchIndexList[_scratchListSize] = (_childIndexLList[nodeIndex][j]);
            _scratchDistList[_scratchListSize] = (ComputeDistFromQuery(_scratchIndexList[_scratchListSize]));
            _scratchListSize++;
          }
        }

        // PartialQuickSort also drops repeated entries of a child reached through several parents,
        // so numFound can be smaller than _scratchListSize.
        numFound = PartialQuickSort(
          _scratchListSize, ref _scratchDistList, ref _scratchIndexList, 0, _scratchListSize - 1);
        prevActiveLevel = activeLevelNext;
        int loc1 = 0;
        while (
          loc1 < numFound &&
          _scratchDistList[loc1] < limit &&
          activeLevelNext < _size
        )
        {
          if (activeLevelNext < 0 || activeLevelNext >= _size)
          {
            ErrorLogger.LogError($"SASH: Ошибка в индексе activeLevelNext = {activeLevelNext}");
            break;
          }
          _queryResultDistList[activeLevelNext] = (_scratchDistList[loc1]);
          _queryResultIndexList[activeLevelNext] = (_scratchIndexList[loc1]);
          activeLevelNext++;
          loc1++;

          if (loc1 < 0 || loc1 >= _scratchDistList.Length)
          {
            ErrorLogger.LogError($"SASH: Ошибка в индексе loc1 = {loc1}");
            break;
          }
        }

        activeLevel = activeLevelNext - 1;
        // Next frontier size: the in-range count scaled and rounded, at least minScratchThreshold,
        // at most numFound; with four parents, sixteen children and scale 1 the minimum is (int)(4
        // * 16 * 0.5 + 0.5) = 32, so 5 in-range children still give a frontier of 32.
        thresh = (int) (loc1 * scaleFactor + 0.5);
        if (thresh < minScratchThreshold)
        {
          thresh = minScratchThreshold;
        }

        if (thresh > numFound)
        {
          thresh = numFound;
        }

        // Extras come from the sorted list right after the in-range entries, so they are the
        // nearest items beyond the limit.
        while (loc1 < thresh)
        {
          activeLevel++;
          if (loc1 < 0 || loc1 >= _scratchDistList.Length)
          {
            ErrorLogger.LogError($"SASH: Ошибка в индексе loc2 = {loc1}");
            break;
          }

          if (activeLevel < 0 || activeLevel >= _size)
          {
            ErrorLogger.LogError($"SASH: Ошибка в индексе activeLevelLast = {activeLevel}");
            break;
          }

          _queryResultDistList[activeLevel] = (_scratchDistList[loc1]);
          _queryResultIndexList[activeLevel] = (_scratchIndexList[loc1]);
          loc1++;
        }
      }

      // Final full sort of in-range items, which also removes any item found twice.
      _queryResultSize = PartialQuickSort(
        activeLevelNext, ref _queryResultDistList, ref _queryResultIndexList, 0, activeLevelNext - 1);
      return _queryResultSize;
    }

    /// <summary>
    /// Finds up to howMany nearest items on the last complete level for the current query: from the
    /// root it runs _levels - 1 passes, each replacing the result with the howMany closest children
    /// of the previous result. It applies no distance limit and does not reach the level being
    /// filled.
    /// </summary>
    private int DoFindParents(int howMany)
    {
      int i;

      _queryResultDistList[0] = ComputeDistFromQuery(0);
      _queryResultIndexList[0] = 0;
      _queryResultSize = 1;

      for (i = 1; i < _levels; i++)
      {
        _scratchListSize = 0;
        for (int j = 0; j < _queryResultSize; j++)
        {
          var nodeIndex = _queryResultIndexList[j];
          var numChildren = _childLSizeList[nodeIndex];
          for (int k = 0; k < numChildren; k++)
          {
            _scratchIndexList[_scratchListSize] = (_childIndexLList[nodeIndex][k]);
            _scratchDistList[_scratchListSize] = (ComputeDistFromQuery(_scratchIndexList[_scratchListSize]));
            _scratchListSize++;
          }
        }

        _queryResultSize = ExtractBestEdges(
          howMany,
          ref _queryResultDistList, ref _queryResultIndexList, 0, _size,
          ref _scratchDistList, ref _scratchIndexList, 0, _scratchListSize - 1);
      }

      return _queryResultSize;
    }

    /// <summary>
    /// Moves the howMany closest entries of the from range, sorted, to the to lists starting at
    /// toFirst, capping howMany at the free capacity; returns how many were moved. The from range
    /// is reordered in place.
    /// </summary>
    private int ExtractBestEdges(
      int howMany, ref double[] toDistList, ref int[] toIndexList, int toFirst, int toCapacity,
      ref double[] fromDistList, ref int[] fromIndexList, int fromFirst, int fromLast)
    {
      int i;
      int numNewNodes = 0;
      if (howMany > (toCapacity - toFirst))
      {
        howMany = toCapacity - toFirst;
      }

      numNewNodes = PartialQuickSort(
        howMany, ref fromDistList, ref fromIndexList, fromFirst, fromLast);
      for (i = 0; i < numNewNodes; i++)
      {
        toDistList[toFirst] = (fromDistList[fromFirst]);
        toIndexList[toFirst] = (fromIndexList[fromFirst]);
        toFirst++;
        fromFirst++;
      }

      return numNewNodes;
    }

    /// <summary>
    /// Reorders the range so its closest howMany distinct entries lead it in ascending order, and
    /// returns their count. An entry repeating another's index and distance is removed. Equal
    /// distances are ordered by index in a rotated order starting just after a randomly drawn
    /// index. Ranges of up to seven entries use insertion sort; larger ones partition around a
    /// random pivot and recurse on the left side first.
    /// </summary>
    private int PartialQuickSort(
      int howMany, ref double[] distList, ref int[] indexList, int rangeFirst, int rangeLast)
    {
      int pivotIndex;
      int i;
      int tempIndex = 0;
      double pivot = 0;
      int numLeft;
      int j = 0;
      int randElement = 0;
      int result = 0;
      if ((rangeLast < rangeFirst) || (howMany < 1))
      {
        return 0;
      }

      if (rangeLast == rangeFirst)
      {
        return 1;
      }

      if (rangeLast - rangeFirst < 7)
      {
        randElement = indexList[_randObj.Next(rangeLast - rangeFirst + 1)];
        for (j = rangeFirst + 1; j <= rangeLast; j++)
        {
          pivot = distList[j];
          tempIndex = indexList[j];
          i = j - 1;
          while (i >= rangeFirst)
          {
            if (distList[i] < pivot)
            {
              break;
            }

            if (distList[i] > pivot)
            {
              distList[i + 1] = distList[i];
              indexList[i + 1] = indexList[i];
              i--;
            }
            else if (indexList[i] != tempIndex)
            {
              // Keeps the earlier entry first when its index precedes tempIndex in the rotated
              // order: indices above randElement come first, then those up to randElement.
              if (
                randElement >= tempIndex && (indexList[i] < tempIndex || randElement < indexList[i])
                || randElement < tempIndex && indexList[i] < tempIndex && randElement < indexList[i])
              {
                break;
              }
              else
              {
                distList[i + 1] = distList[i];
                indexList[i + 1] = indexList[i];
                i--;
              }
            }
            else
            {
              // Same index at equal distance is a duplicate: the gap is closed, the last entry
              // moves into slot j for the next pass and the range shrinks. For distances 0.5, 0.2,
              // 0.5 with indices 4, 7, 4 the result is two entries, 0.2 for 7 then 0.5 for 4.
              for (int k = i + 1; k < j; k++)
              {
                distList[k] = distList[k + 1];
                indexList[k] = indexList[k + 1];
              }

              distList[j] = distList[rangeLast];
              indexList[j] = indexList[rangeLast];
              rangeLast--;
              j--;
              i = rangeLast;
              break;
            }
          }

          i++;
          distList[i] = pivot;
          indexList[i] = tempIndex;
        }

        numLeft = rangeLast - rangeFirst + 1;
        if (numLeft > howMany)
        {
          numLeft = howMany;
        }

        return numLeft;
      }

      pivotIndex = rangeFirst + _randObj.Next(rangeLast - rangeFirst + 1);
      randElement = indexList[_randObj.Next(rangeLast - rangeFirst + 1)];
      pivot = distList[pivotIndex];
      distList[pivotIndex] = distList[rangeFirst];
      distList[rangeFirst] = pivot;
      tempIndex = indexList[pivotIndex];
      indexList[pivotIndex] = indexList[rangeFirst];
      indexList[rangeFirst] = tempIndex;
      for (i = rangeFirst + 1; i <= rangeLast;)
      {
        // Removes every other copy of the pivot's entry before partitioning, pulling entries in
        // from the end.
        if (tempIndex == indexList[i] && Math.Abs(pivot - distList[i]) < _epsilon)
        {
          distList[i] = distList[rangeLast];
          indexList[i] = indexList[rangeLast];
          rangeLast--;
        }
        else
        {
          i++;
        }
      }

      i = rangeFirst;
      j = rangeLast + 1;
      while (true)
      {
        // Uses the same tie-break as the insertion sort: entries ranked after the pivot stay
        // right, those ranked before it go left.
        for (j = j - 1; distList[j] > pivot || (Math.Abs(distList[j] - pivot) < _epsilon && j > i) &&
                        (randElement >= tempIndex && tempIndex < indexList[j] && indexList[j] <= randElement ||
                         randElement < tempIndex && tempIndex < indexList[j] ||
                         randElement < tempIndex && indexList[j] <= randElement); j--)
        {
          ;
        }

        for (i = i + 1; i < j; i++)
        {
          if (!(
            distList[i] < pivot || Math.Abs(distList[i] - pivot) < _epsilon &&
            (
              randElement >= tempIndex && (
                indexList[i] <= tempIndex || randElement < indexList[i])
              || randElement < tempIndex && indexList[i] <= tempIndex
                                         && randElement < indexList[i]))) break;
        }

        // Swap _left[_j] and _left[_i]
        if (i >= j)
        {
          break;
        }

        {
          var t = distList[i];
          distList[i] = distList[j];
          distList[j] = t;
          var tt = indexList[i];
          indexList[i] = indexList[j];
          indexList[j] = tt;
        }
      }

      distList[rangeFirst] = distList[i];
      distList[i] = pivot;
      indexList[rangeFirst] = indexList[i];
      indexList[i] = tempIndex;
      pivotIndex = i;
      result = PartialQuickSort(howMany, ref distList, ref indexList, rangeFirst, pivotIndex - 1);

      // The left side already supplies howMany - 1 or more entries; the pivot fills the last slot
      // when exactly howMany - 1 came from the left.
      if (result >= (howMany - 1))
      {
        if (result == howMany - 1)
        {
          distList[rangeFirst + result] = pivot;
          indexList[rangeFirst + result] = tempIndex;
        }

        return howMany;
      }
      else if (result < pivotIndex - rangeFirst)
      {
        int numDupes = pivotIndex - rangeFirst - result;
        i = rangeLast;
        if (numDupes > (rangeLast - pivotIndex))
        {
          numDupes = rangeLast - pivotIndex;
          rangeLast = rangeFirst + result + numDupes;
        }
        else
        {
          rangeLast -= numDupes;
        }

        j = rangeFirst + result + 1;
        for (int k = 0; k < numDupes; k++)
        {
          distList[j] = distList[i];
          indexList[j] = indexList[i];
          j++;
          i--;
        }
      }

      distList[rangeFirst + result] = pivot;
      indexList[rangeFirst + result] = tempIndex;
      // The pivot takes the slot after the left result and the right side supplies the remaining
      // howMany - result - 1 entries.
      return result + 1 + PartialQuickSort(
               howMany - result - 1, ref distList, ref indexList, rangeFirst + result + 1, rangeLast);
    }

    /// <summary>
    /// Allocates every per-item list for numItems items and resets it to empty, with -1 sentinels
    /// in distance and result arrays. It counts doubling levels, e.g. 4 for 10 items since 1 + 2 +
    /// 4 + 8 = 15, sizes the level arrays from that, then sets _levels to 0 so AddElement builds
    /// levels from scratch.
    /// </summary>
    private void ReserveStorage(int numItems, int numParents)
    {
      int levelNum;
      _size = numItems;

      _maxParents = numParents > 3 ? numParents : 3;
      _maxChildren = 4 * _maxParents;
      _levels = 1;
      {
        int levelCount = 1, prevSumLevelCounts = 0, sumLevelCounts = 1;
        while (_size - 1 < prevSumLevelCounts || sumLevelCounts < _size)
        {
          levelCount *= _levelGrothFactor; // 2^levelNum
          prevSumLevelCounts = sumLevelCounts;
          sumLevelCounts = prevSumLevelCounts + levelCount;
          _levels++;
        }
      }

      _levelQuotaList = new int[_levels];
      _sampleSizeList = new int[_levels + 1];
      {
        var curSize = _size;
        for (levelNum = 0; levelNum < _levels; levelNum++)
        {
          _levelQuotaList[levelNum] = 0;
          _sampleSizeList[levelNum] = curSize;
          // Halves with rounding up: 10, 5, 3, 2 for ten items.
          curSize = (curSize + 1) / 2;
        }
      }
      _sampleSizeList[_levels] = 1;

      _internToExternMapping = new int[_size];
      for (var i = 0; i < _size; i++)
      {
        _internToExternMapping[i] = i;
      }


      _parentIndexLList = new int[_size][];
      _parentDistLList = new double[_size][];
      _parentLSizeList = new int[_size];
      _childIndexLList = new int[_size][];
      _childDistLList = new double[_size][];
      _childLSizeList = new int[_size];
      for (var i = 0; i < _size; i++)
      {
        _parentIndexLList[i] = null;
        _parentDistLList[i] = null;
        _parentLSizeList[i] = 0;
        _childIndexLList[i] = null;
        _childDistLList[i] = null;
        _childLSizeList[i] = 0;
      }

      _distFromQueryList = new double[_size];
      _storedDistIndexList = new int[_size];
      _numStoredDists = 0;

      _queryResultDistList = new double[_size];
      _queryResultIndexList = new int[_size];
      _queryResultSize = 0;
      for (int i = 0; i < _size; i++)
      {
        _distFromQueryList[i] = -1;
        _storedDistIndexList[i] = -1;
        _queryResultDistList[i] = -1;
        _queryResultIndexList[i] = -1;
      }

      // Scratch room for the children of half the items, e.g. 16 * 5 = 80 for ten items with four
      // parents.
      _scratchListSize = _maxChildren * ((_size + 1) / 2);
      _scratchDistList = new double[_scratchListSize];
      _scratchIndexList = new int[_scratchListSize];
      for (int i = 0; i < _scratchListSize; i++)
      {
        _scratchDistList[i] = -1;
        _scratchIndexList[i] = -1;
      }

      _scratchListSize = 0;

      _levels = 0;
    }

    /// <summary>
    /// Resets only the memo entries filled for the previous query, so switching queries costs time
    /// in the number of distances computed, not in _size; must run before distances are computed
    /// for a new query.
    /// </summary>
    private void SetNewQuery(T query)
    {
      for (int i = 0; i < _numStoredDists; i++)
      {
        _distFromQueryList[_storedDistIndexList[i]] = -1;
      }

      _query = query;
      _numStoredDists = 0;
    }

    /// <summary>
    /// Moves the bounds to the next level, growth factor times larger: from 3 to 7 with capacity 4
    /// to 7 to 15 with capacity 8.
    /// </summary>
    private void UpdateMinMaxLevelNum()
    {
      _curLevelCapacity *= _levelGrothFactor;
      _curMinLevelElement = _curMaxLevelElement;
      _curMaxLevelElement = _curMinLevelElement + _curLevelCapacity;
      _levels++;
    }

    /// <summary>
    /// Adds the index of every cached entry closer than limit and refreshes its timestamp, then
    /// drops entries idle past the threshold by shifting the rest down; refreshing first means an
    /// entry matching now is not dropped in the same pass.
    /// </summary>
    private void CheckSimilarEmelentInCache(T query, double limit, List<int> result)
    {
      _curTime = DateTime.UtcNow;
      for (int i = 0; i < _cacheCounter; i++)
      {
        var item = _cacheElements[i];
        if (_comparer.GetDistance(query, item.Element) < limit)
        {
          item.TimeLastChange = _curTime;
          result.Add(item.Index);
        }

        if (_curTime - item.TimeLastChange > TimeThresholdRemoveFromCache)
        {
          if (i + 1 < _cacheCounter)
            Array.Copy(_cacheElements, i + 1, _cacheElements, i, _cacheCounter - i - 1);
          _cacheCounter--;
          // Revisits slot i, which now holds the next entry.
          i--;
        }
      }
    }

    /// <summary>
    /// Adds only while there is room; entries leave only by expiry in CheckSimilarEmelentInCache.
    /// </summary>
    private void AddNewElementInCache(DateTime curTime, T query, int index)
    {
      if (_cacheCounter < MaxCacheElements)
      {
        _cacheElements[_cacheCounter] = new CacheIndexElement<T>(curTime, query, index);
        _cacheCounter++;
      }
    }
  }
}
