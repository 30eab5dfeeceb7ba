// The archive's stream description (StreamDescription, made as MediaStreamDescriptor(archiveType, mediaType,
// objectGuid)) is the built ArchiveMediaKey: the archive type, the kind of media and the source (issue 25).
global using StreamDescription = ArchiveMediaKey;
global using MediaStreamDescriptor = ArchiveMediaKey;
// The writers' key (FileKey: SynchronizerRegistry's one writer per key, ArchiveSet's reader per key, looked up in the
// stream descriptions registry) is that stream description too.
global using FileKey = ArchiveMediaKey;
