// Stand-in for the obfuscator's string table: the server fetches the strings it hides by number through
// Module.aa/ab/ac/v/w/y/z<T>(uint). Nothing is decoded here and no text is put back: every call returns the
// number itself as text (default(T) for any other T), so the code runs and reveals nothing.
using System.Globalization;

internal static class Module
{
    internal static T aa<T>(uint id) { return Entry<T>(id); }

    internal static T ab<T>(uint id) { return Entry<T>(id); }

    internal static T ac<T>(uint id) { return Entry<T>(id); }

    // Where the decompiled code kept only the placeholder name of a hidden string (Module.ac("Error1")), that
    // placeholder is the text.
    internal static string ac(string placeholder) { return placeholder; }

    /// <summary>The folder the server's program lies in, without the closing separator.</summary>
    internal static string app_Location
    {
        get { return System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
    }

    internal static T v<T>(uint id) { return Entry<T>(id); }

    internal static T w<T>(uint id) { return Entry<T>(id); }

    internal static T y<T>(uint id) { return Entry<T>(id); }

    internal static T z<T>(uint id) { return Entry<T>(id); }

    private static T Entry<T>(uint id)
    {
        if (typeof(T) == typeof(string))
            return (T)(object)id.ToString(CultureInfo.InvariantCulture);
        return default(T);
    }
}
