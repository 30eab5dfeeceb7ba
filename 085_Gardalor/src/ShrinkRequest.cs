/// <summary>
/// What an IDatabaseShrinker is asked to compact; written from its callers, which name it only.
/// </summary>
internal class ShrinkRequest
{
}
