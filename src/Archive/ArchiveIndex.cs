/*
 * Describes an archive index as a folder id plus an ordered array of native record handles, and
 * runs a background generator that writes such indexes to storage. The constructor of
 * ArchiveIndexGenerator starts a worker loop that calls the inherited ProcessArchiveIndexes every
 * 500 ms. TerminateAndWait sets a flag under SyncRoot, so the worker makes one last pass, signals
 * _terminated and exits. TerminateAndWait then hands every folder key still held by the
 * initializers to the sequence filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.Util;
using Common;
using CommonTools;
using CommonTools.Logging;


namespace Archive
{
    class ArchiveIndex
    {
        nint[] _handles;
        public readonly ServerIdName Folder;

        /// <summary>
        /// The setter is private, so outside code can only replace the array through RemoveAt.
        /// </summary>
        public nint[] Handles
        {
            get { return _handles; } 
            private set { _handles = value; }
        }
        public ArchiveIndex(ServerIdName folder,nint[] sortedPointers)
        {
            Folder = folder;
            Handles = sortedPointers;
        }
        public int Size
        {
            get
            {
                // The serialized length is the header, the folder, a fixed 4 bytes and each record
                // read back from its handle. An empty handle array gives header + folder + 4.
                return SerializationHelper.GetHeaderSize() + Folder.SerializedSize + 4 +
                       Handles.Sum(intPtr => ArchiveRecord.FromNative(intPtr).SerializedSize);
            }
        }

        /// <summary>
        /// The comparison depends on order: the same records in a different order count as unequal.
        /// Records are compared by value, not by handle.
        /// </summary>
        public bool ContentEquals(object obj)
        {
            if (!(obj is ArchiveIndex))
                return false;
            var index = (ArchiveIndex) obj;

            if (!Folder.ValueEquals(index.Folder))
                return false;
            if (Handles.Length != index.Handles.Length)
                return false;
            for (int i = 0; i < Handles.Length; i++)
            {
                var item = ArchiveRecord.FromNative(Handles[i]);
                var otherItem = ArchiveRecord.FromNative(index.Handles[i]);
                if (!item.ValueEquals(otherItem))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The method builds a new, shorter array instead of shifting in place. For example, with
        /// length 5 and pos 2, elements 0–1 are copied, then elements 3–4 move to positions 2–3,
        /// giving length 4.
        /// </summary>
        public void RemoveAt(int pos)
        {
            if(pos<0 || pos>=Handles.Length)
                throw new IndexOutOfRangeException("ArchiveIndex");
            var newArray=new nint[Handles.Length-1];
           
            if (pos>0)
                Array.Copy(Handles, 0, newArray, 0, pos);
            if(pos<Handles.Length-1)
                Array.Copy(Handles, pos+1, newArray, pos, Handles.Length-pos - 1);
           

            Handles = newArray;
        }
    }

    /// <summary>
    /// Генератор архивного индекса.
    /// </summary>
    class ArchiveIndexGenerator : ArchiveIndexManagerBase
    {

        //обработка поставленных в очередь файлов.
        readonly ManualResetEvent _terminated;
        bool _isTerminating;
        readonly ISequenceFilter _folderIndexGenerator;

        /// <summary>
        /// If the drive is already shutting down, the constructor returns before the null check. No
        /// worker thread starts and _folderIndexGenerator stays null.
        /// </summary>
        public ArchiveIndexGenerator(DriveArchiveStore archive, ISequenceFilter folderIndexGenerator, LoadedIndexes indexesHolder, ILinkTable linkTable, IFileLinkUpdater fileLinkUpdater, FileGroupingByDepth currentVideoFPS) : base(archive, indexesHolder, linkTable, fileLinkUpdater, currentVideoFPS)
        {
            _terminated = new ManualResetEvent(false);
            if (StorageDrive.IsShutdowning)
                return;
            if(folderIndexGenerator==null)
                throw new ArgumentNullException("folderIndexGenerator");
            _folderIndexGenerator = folderIndexGenerator;
            ThreadWrapper.Run(WorkFunc, "ArchiveIndexGenerator Thread");
        }

        public override bool TerminateAndWait(int msTimeout)
        {
            lock (SyncRoot)
            {
                _isTerminating = true;
            }
            // During shutdown the call returns at once without waiting for the worker or handing
            // keys to the filter.
            if (StorageDrive.IsShutdowning)
                return true;
            // The result is false if the worker has not finished its last pass within msTimeout.
            // The pending keys are still processed after that.
            var result = _terminated.WaitOne(msTimeout);
            lock (SyncRoot)
            {
                ProcessUntreatedEvents();
            }
            return result;
        }

        public override bool TrySaveArchiveIndex(ArchiveIndex index, FolderSnapshot[] items)
        {
            if (StorageDrive.IsShutdowning)
                return false;
            try
            {
                // The buffer is sized from the index and every snapshot together, so one Write
                // call emits the whole index.
                var streamLength = index.Size + items.Sum(item => item.Size);
                var buffer=new byte[streamLength];
              
                BinarySerializer.Write(index, items, buffer, 0);

                using (var indexStream = StorageDrive.ReadSamples(index.Folder, streamLength))
                {
                    indexStream.Write(buffer, 0, streamLength);
                }
            }
            catch (Exception x)
            {
                StorageDrive.IsAvailable(index.Folder);
                // Any failure in sizing, serializing or writing is logged and reported as false.
                // It does not propagate.
                ArchiveLogs.ErrorLogger.LogInfoException(x, "Не смогли сохранить архивный индекс на диск.");
                return false;
            }
            return true;
        }


        private void ProcessUntreatedEvents()
        {
            // Folder ids are grouped under their media description. The Contains check drops
            // duplicate ids, so each (description, folder) pair reaches IsReady exactly once.
            var toAdd = new Dictionary<ArchiveMediaDescriptionKey, List<Guid>>();

            foreach (var item in ArchiveIndexesHolder.Initializers.GetEnumerator())
            {
                var key = item.Key;
                List<Guid> list;
                if (!toAdd.TryGetValue(key.Description, out list))
                {
                    list = new List<Guid>();
                    toAdd[key.Description] = list;
                }
                if (!list.Contains(key.FolderId))
                    list.Add(key.FolderId);
            }
            foreach (var t in toAdd)
            {
                foreach (var item in t.Value)
                {
                    var m = new FolderKey(t.Key, item);
                    _folderIndexGenerator.IsReady(m);
                }
            }
        }

        private void WorkFunc(ThreadArgs threadArgs)
        {
            try
            {
                // The worker reads the terminate flag under the same lock that TerminateAndWait
                // uses to set it. The pass that sees the flag runs with triggered true before the
                // loop exits.
                while (threadArgs.IsNotCanceled)
                {
                    bool triggered;
                    lock (SyncRoot)
                    {
                        triggered = _isTerminating;
                    }
                    try
                    {
                        ProcessArchiveIndexes(triggered);
                    }
                    catch (Exception e)
                    {
                        // An error in one pass is logged and the loop continues. _terminated is
                        // still set if termination was requested.
                        ArchiveLogs.ErrorLogger.LogInfoException(e, "Ошибка в в обрабокте накопившихся файлов.");
                    }
                    if (triggered)
                    {
                        _terminated.Set();
                        break;
                    }

                    Thread.Sleep(500);
                }
            }
            catch (Exception e)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(e, "Ошибка в ArchiveIndexGenerator Thread");
            }
        }
    }
}
