/// <summary>
/// Computes the 32-bit FNV-1a hash of a string, one UTF-16 char per step.
/// </summary>
internal sealed class FnvHasher
{
    internal static uint ComputeHash(string value)
    {
        uint hash = default;
        // Null input yields zero.
        if (value != null)
        {
            hash = 2166136261u;
            for (int i = 0; i < value.Length; i++)
            {
                hash = (value[i] ^ hash) * 16777619u;
            }
        }
        return hash;
    }
}
