/*
 * Describes one storage drive's settings in readonly fields that the constructor sets once, and is
 * marked both Serializable and GardalorSerializable.
 */
using System;

namespace Gardalor.NewArchive
{
    [Serializable]
    [GardalorSerializable]
    internal class StorageDriveInfo
    {
        public readonly Guid DriveId;
        public readonly string StoragePath;
        public readonly long KeepFreeBytes;
        public readonly long MaxStorageBytes;
        public readonly long OneFileLengthInBytes;
        public readonly bool EmergencyDrive;
        public readonly bool DuplicateDrive;
        public readonly int SequentialWriteFramesCount;

        public StorageDriveInfo(Guid driveId, string storagePath, long keepFreeBytes, long maxStorageBytes, long oneFileLengthInBytes, bool emergencyDrive = false, bool duplicateDrive = false, int sequentialWriteFramesCount = 10)
        {
            // Each of the three byte sizes must be zero or more; a negative one throws
            // ArgumentOutOfRangeException naming that parameter, while zero passes.
            if (keepFreeBytes < 0)
            {
                throw new ArgumentOutOfRangeException("keepFreeBytes");
            }

            if (maxStorageBytes < 0)
            {
                throw new ArgumentOutOfRangeException("maxStorageBytes");
            }

            if (oneFileLengthInBytes < 0)
            {
                throw new ArgumentOutOfRangeException("oneFileLengthInBytes");
            }

            // Only the byte sizes are checked; the ID, path and flags are stored as given, and the
            // frame count defaults to 10.
            DriveId = driveId;
            StoragePath = storagePath;
            KeepFreeBytes = keepFreeBytes;
            MaxStorageBytes = maxStorageBytes;
            OneFileLengthInBytes = oneFileLengthInBytes;
            EmergencyDrive = emergencyDrive;
            DuplicateDrive = duplicateDrive;
            SequentialWriteFramesCount = sequentialWriteFramesCount;
        }
    }
}
