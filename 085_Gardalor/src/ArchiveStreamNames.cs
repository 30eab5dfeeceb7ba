// The archive's stream description (StreamDescription, made as MediaStreamDescriptor(archiveType, mediaType,
// objectGuid)) is the built ArchiveMediaKey: the archive type, the kind of media and the source (issue 25).
global using StreamDescription = ArchiveMediaKey;
global using MediaStreamDescriptor = ArchiveMediaKey;
