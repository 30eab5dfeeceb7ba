/*
 * Immutable record of one file or folder to archive: its disk path, its path inside the zip, and
 * the local time used to order and filter it.
 */
using System;

namespace LogPackUtil
{
    class ZippingItem
    {
        public readonly DateTime CreationTimeLocal;
        public readonly string FileOrDirectoryPathOnDisk;
        public readonly string FileOrDirectoryPathInArchive;

        public ZippingItem(DateTime creationTimeLocal, string fileOrDirectoryPathOnDisk, string fileOrDirectoryPathInArchive)
        {
            CreationTimeLocal = creationTimeLocal;
            FileOrDirectoryPathOnDisk = fileOrDirectoryPathOnDisk;
            FileOrDirectoryPathInArchive = fileOrDirectoryPathInArchive;
        }
    }
}
