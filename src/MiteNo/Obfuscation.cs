namespace MiteNo
{
    /// <summary>
    /// Written from the plug-in's McObfuscation marks (McObfuscation(Obfuscation.Exclude)): the mark's value, which
    /// the build does not read.
    /// </summary>
    internal static class Obfuscation
    {
        public const string Exclude = "Exclude";
    }
}
