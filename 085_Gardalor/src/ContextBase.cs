/// <summary>
/// Empty base type giving the context payloads one shared type.
/// </summary>
public class ContextBase
{
}
