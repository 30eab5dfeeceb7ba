/*
 * Stores one value per file in a three-level map: media description, then folder id, then file id.
 * The inner levels are created on the first SetValue. Lookups and deletes walk the same three keys
 * taken from an ArchiveStreamKey and return false at the first missing level. FilesCount reports
 * the size of one folder, and GetEnumerator walks every stored key-value pair.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Gardalor.NewArchive
{
    internal class FileInitializerDictionary<T>
    {
        private readonly Dictionary<ArchiveMediaDescriptionKey, MediaDescriptionHolder<T>>
            _descriptionHolders = new Dictionary<ArchiveMediaDescriptionKey, MediaDescriptionHolder<T>>();

        public void SetValue(ArchiveStreamKey fileInitializer, T data)
        {
            // Missing levels are created here, so the first SetValue for a new description and
            // folder adds both holders before storing the file.
            if (!_descriptionHolders.TryGetValue(fileInitializer.Description, out MediaDescriptionHolder<T> descriptionHolder))
            {
                descriptionHolder = new MediaDescriptionHolder<T>();
                _descriptionHolders.Add(fileInitializer.Description, descriptionHolder);
            }

            if (!descriptionHolder.FolderHolders.TryGetValue(fileInitializer.FolderId, out FolderHolder<T> folderHolder))
            {
                folderHolder = new FolderHolder<T>();
                descriptionHolder.FolderHolders.Add(fileInitializer.FolderId, folderHolder);
            }

            // The file and its key are one record (ArchiveStreamKey), so the cast through object
            // only copies it.
            folderHolder.DataMap[fileInitializer.FileId] =
                new KeyValuePair<ArchiveStreamKey, T>((ArchiveStreamKey)(object)fileInitializer, data);
        }

        public bool TryGetValue(ArchiveStreamKey fileInitializer, out T value)
        {
            // The out value stays default(T) on every false return.
            value = default(T);
            if (!_descriptionHolders.TryGetValue(fileInitializer.Description, out MediaDescriptionHolder<T> descriptionHolder))
            {
                return false;
            }

            if (!descriptionHolder.FolderHolders.TryGetValue(fileInitializer.FolderId, out FolderHolder<T> folderHolder))
            {
                return false;
            }

            if (!folderHolder.DataMap.TryGetValue(fileInitializer.FileId, out KeyValuePair<ArchiveStreamKey, T> valuePair))
            {
                return false;
            }

            value = valuePair.Value;
            return true;
        }

        public bool TryDeleteValue(ArchiveStreamKey fileInitializer)
        {
            if (!_descriptionHolders.TryGetValue(fileInitializer.Description, out var descriptionHolder))
            {
                return false;
            }

            if (!descriptionHolder.FolderHolders.TryGetValue(fileInitializer.FolderId, out var folderHolder))
            {
                return false;
            }

            if (!folderHolder.DataMap.TryGetValue(fileInitializer.FileId, out var valuePair))
            {
                return false;
            }

            // The entry was found above, so Remove returns true here. A folder left empty is
            // dropped, but its description holder stays even with no folders. For example,
            // deleting a folder's only file removes that folder key, and FilesCount then returns 0
            // for it.
            var result = folderHolder.DataMap.Remove(fileInitializer.FileId);
            if (folderHolder.DataMap.Count == 0)
            {
                descriptionHolder.FolderHolders.Remove(fileInitializer.FolderId);
            }

            return result;
        }

        /// <summary>
        /// This is an iterator method, not IEnumerable.GetEnumerator, and it yields lazily. Adding
        /// or removing entries while a caller is still enumerating makes the underlying Dictionary
        /// throw InvalidOperationException.
        /// </summary>
        public IEnumerable<KeyValuePair<ArchiveStreamKey, T>> GetEnumerator()
        {
            foreach (var mediaPair in _descriptionHolders)
            {
                foreach (var folderPair in mediaPair.Value.FolderHolders)
                {
                    foreach (var filePair in folderPair.Value.DataMap)
                    {
                        yield return filePair.Value;
                    }
                }
            }
        }

        /// <summary>
        /// A missing description or folder counts as zero files rather than an error.
        /// </summary>
        public int FilesCount(ArchiveMediaDescriptionKey description, Guid folderId)
        {
            if (!_descriptionHolders.TryGetValue(description, out var descriptionHolder))
            {
                return 0;
            }

            if (!descriptionHolder.FolderHolders.TryGetValue(folderId, out var folderHolder))
            {
                return 0;
            }

            return folderHolder.DataMap.Count;
        }

        private class MediaDescriptionHolder<T1>
        {
            public readonly Dictionary<Guid, FolderHolder<T1>> FolderHolders = new Dictionary<Guid, FolderHolder<T1>>();
        }

        private class FolderHolder<T3>
        {
            /// <summary>
            /// Each entry keeps the full stream key beside its value so enumeration can return
            /// both. Setting the same file id twice replaces the earlier pair, so the count stays
            /// at one.
            /// </summary>
            public readonly Dictionary<Guid, KeyValuePair<ArchiveStreamKey, T3>>
                DataMap = new Dictionary<Guid, KeyValuePair<ArchiveStreamKey, T3>>();
        }
    }
}
