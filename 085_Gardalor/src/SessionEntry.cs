/*
 * Pairs an archive with a file access event in two public mutable fields.
 */
using Gardalor.NewArchive;

internal class SessionEntry{
    public IShrinkableArchive owner;
    public FileAccessEvent session;
}
