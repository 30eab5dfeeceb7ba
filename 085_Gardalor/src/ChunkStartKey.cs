// The key UsageTally adds bytes up by (and WeightedChunk weighs): a drive, as FileDeletionScheduler, its one user,
// charges the files it picks to the drive they lie on (the empty class written before is gone).
global using ChunkStartKey = IArchiveStorage;
