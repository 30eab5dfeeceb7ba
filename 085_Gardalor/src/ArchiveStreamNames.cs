// The archive's stream description (StreamDescription, made as MediaStreamDescriptor(archiveType, mediaType,
// objectGuid)) is the built ArchiveMediaKey: the archive type, the kind of media and the source.
global using StreamDescription = ArchiveMediaKey;
global using MediaStreamDescriptor = ArchiveMediaKey;
// The stream the archive's readers are asked for (MediaRequest(archiveType, mediaType, channel), written in 055 as a
// class of its own) is the same key.
global using MediaRequest = ArchiveMediaKey;
// The writers' key (FileKey: SynchronizerRegistry's one writer per key, ArchiveSet's reader per key, looked up in the
// stream descriptions registry) is a stream layer's: StorageContainer's HddGuid (made as new HddGuid(description, index),
// read from a file's ArchiveIndex.Description), the built ArchiveMediaDescriptionKey.
global using FileKey = ArchiveMediaDescriptionKey;
