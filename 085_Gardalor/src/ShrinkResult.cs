/// <summary>
/// What an IDatabaseShrinker's compaction reports; written from its callers, which name it only.
/// </summary>
internal class ShrinkResult
{
}
