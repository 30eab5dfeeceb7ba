/// <summary>
/// What an IDatabaseShrinker's compaction reports; its callers only name it.
/// </summary>
internal class ShrinkResult
{
}
