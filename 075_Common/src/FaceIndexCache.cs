/*
 * Process-wide cache of face index storages keyed by path. Instance creates the single object
 * lazily under a static lock. On a cache miss, GetOrLoadIndex takes an empty storage and a
 * serializer from the module. It then decompresses each database record's index, adds it under the
 * record id, logs the count and caches the storage. Later calls with the same path return that
 * storage whatever module or database they pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using FaceRecognition;
using FaceRecognition.Common;

class FaceIndexCache
{
    #region Singleton
    private static FaceIndexCache _instance;

    public static FaceIndexCache Instance
    {
        get
        {
            lock (_lockObject)
            {
                return _instance ?? ( _instance = new FaceIndexCache() );
            }
        }
    }
    #endregion

    private readonly object _instanceLockObject = new object();
    private readonly System.Collections.Generic.Dictionary<string, IFaceIndexStorage> _dictionary =
                                          new System.Collections.Generic.Dictionary<string, IFaceIndexStorage>();

    private FaceIndexCache()
    {
    }

    public IFaceIndexStorage GetOrLoadIndex(string path, IFaceRecognitionModule module, IFaceDatabaseProvider faceDatabase )
    {
        // A single lock covers the whole load, so callers for any path wait until a running load
        // finishes; the plain Dictionary depends on this lock.
        lock (_instanceLockObject)
        {
            if (_dictionary.ContainsKey(path))
                return _dictionary[path];

            var indexStorage = module.GetStorage();
            var records = faceDatabase.GetBinaryData();

            var itemData = module.GetIndexSerializer();

            // The count is used only for the log; an empty database still caches a storage with
            // zero indexes.
            var info = 0;
            foreach( var recordBinaryData in records )
            {
                var index = itemData.Decompress(recordBinaryData.FaceCompressedIndex);
                indexStorage.AddIndex( index, recordBinaryData.RecordId );
                info++;
            }

            LogManager.LogInfo(string.Format("Для пути {0} загружено ({1}) индексов.", path, info) + 
                               string.Format("{0}", Environment.NewLine));
            _dictionary[ path ] = indexStorage;
            return _dictionary[path];
        }
    }

    /// <summary>
    /// As a static field initializer, it is set before Instance first reads it, whatever its
    /// position in the class.
    /// </summary>
    private static readonly object _lockObject = new object();
}
