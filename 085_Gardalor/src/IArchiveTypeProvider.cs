/*
 * Exposes a single method that reports an ArchiveTypes value.
 */
using Gardalor.NewArchive;

internal interface IArchiveTypeProvider
{
    ArchiveTypes GetArchiveType();
}
