/*
 * Thin lookups of a text encoding by code page number or by name.
 */
using System.Text;

public static class CodePages {
    public static Encoding GetEncoding(int codePage)
    {
        return Encoding.GetEncoding(codePage);
    }

    public static Encoding GetEncoding(string name)
    {
        return Encoding.GetEncoding(name);
    }
}
