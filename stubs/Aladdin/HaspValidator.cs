// Stand-in for the server's calls into the HASP key (its key code, the active key, a session, the key's
// memory, its licence values): no HASP key is present on this machine, so the key number reads 0, no session
// opens, nothing is written, no licence value is read and no key material is given.
using System;
using Aladdin.HASP;

/// <summary>The key number and security flag a HASP key reports; 0 when no key is present.</summary>
public sealed class HaspKeyCode
{
    public int KeyNumber { get; set; }

    public int SecurityFlag { get; set; }

    public int KeyValue { get; set; }
}

public static class HaspValidator
{
    public static HaspKeyCode GetActiveKeyCode()
    {
        return new HaspKeyCode();
    }

    public static int GetActiveKeyNumber()
    {
        return 0;
    }

    public static Hasp CreateSession()
    {
        return null;
    }

    public static void WriteFile(Hasp session, int fileId, byte[] block, long fileTime)
    {
    }

    /// <summary>The licence values the HASP key holds: none without a key.</summary>
    public static System.Collections.Generic.IEnumerable<int> EnumerateNumbers()
    {
        return new int[0];
    }

    /// <summary>Closes a HASP session; none is ever open here.</summary>
    public static void Release(object session)
    {
    }

    /// <summary>
    /// The session of a HASP key looked up again (the server does so each time it hands the session out): with no
    /// key present there is none.
    /// </summary>
    public static Hasp Wrap(Hasp session)
    {
        return CreateSession();
    }

    public static HaspKeyCode GetKeyMaterialSource()
    {
        return GetActiveKeyCode();
    }

    public static byte[] GetKeyBytes(int keyValue)
    {
        throw new InvalidOperationException("No HASP key is present to read key material from.");
    }
}
