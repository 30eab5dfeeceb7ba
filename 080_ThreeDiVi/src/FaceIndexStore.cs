/*
 * Keeps an in-memory list of person/face-index pairs and searches it for the best match. Add and
 * remove take the write lock. TryFindMatch holds the read lock for the whole scan, so several
 * searches can overlap, while compareLock lets only one native comparison run at a time. A person
 * can have several entries, and RemovePerson deletes all of them.
 */
using System;
using FaceRecognition.Common;
using System.Collections.Generic;
using System.Threading;

class FaceIndexStore : IFaceIndexStorage
{
    readonly List<KeyValuePair<Guid, FaceIndex>> indexes = new List<KeyValuePair<Guid, FaceIndex>>();
    readonly ReaderWriterLockSlim indexLock = new ReaderWriterLockSlim();
    readonly Object compareLock = new Object();

    public void AddIndex(IFaceIndex index, Guid personId)
    {
        // Guid.Empty is refused because TryFindMatch returns it as the no-match value.
        if (personId == Guid.Empty) throw new ArgumentException("personId");
        if ((object)index == null) throw new ArgumentNullException("index");

        indexLock.EnterWriteLock();
        try
        {
            indexes.Add(new KeyValuePair<Guid, FaceIndex>(personId, (FaceIndex)index));
        }
        finally
        {
            indexLock.ExitWriteLock();
        }
    }

    public void RemovePerson(Guid personId)
    {
        indexLock.EnterWriteLock();
        try
        {
            int index = 0;
            // Removes the first entry for the person on each pass until FindIndex reports -1, so
            // every entry for that person goes.
            while (index > -1)
            {
                index = indexes.FindIndex(pair => pair.Key == personId);
                if (index == -1) return;
                indexes.RemoveAt(index);
            }
        }
        finally
        {
            indexLock.ExitWriteLock();
        }
    }

    public bool TryFindMatch(IFaceIndex index, double threshold, out Guid personId)
    {
        personId = Guid.Empty;

        indexLock.EnterReadLock();
        try
        {
            // Tracks the smallest qualifying value seen so far; starting at MaxValue lets the
            // first entry at or above the threshold win.
            double maxSimilarity = Double.MaxValue;
            bool found = false;
            foreach (var dbIndexPair in indexes)
            {
                double similarity;
                lock (compareLock)
                    similarity = FaceIndex.ComputeDistance((FaceIndex)index, dbIndexPair.Value);

                // Example with threshold 0.5 and values 0.7, 0.4, 0.6: 0.4 is rejected, 0.7 is
                // taken, then 0.6 replaces it. Because the comparison is strict, a tie keeps the
                // earlier entry.
                if (similarity >= threshold && similarity < maxSimilarity)
                {
                    maxSimilarity = similarity;
                    personId = dbIndexPair.Key;
                    found = true;
                }
            }
            return found;
        }
        finally
        {
            indexLock.ExitReadLock();
        }
    }
}
