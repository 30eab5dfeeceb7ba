/// <summary>
/// What an IDatabaseShrinker is asked to compact; its callers only name it.
/// </summary>
internal class ShrinkRequest
{
}
