/*
 * Reads, as text, the embedded manifest resources of the assembly that contains a given type,
 * either a single resource by full name or every resource whose name shares a prefix.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.IO;

/// <summary>
/// Работа с встроенными ресурсами dll или exe
/// Получить строку или список строк из ресурсов
/// </summary>
public static class ResourceLoader
{
    public static string ReadEmbeddedResource(string resName, Type typeInAssembly)
    {
        Assembly assembly = typeInAssembly.Assembly;

        return ReadEmbededResourse(resName, assembly);
    }

    public static Dictionary<string, string> ReadEmbeddedResources(string resPrefix, Type typeInAssembly)
    {
        Dictionary<string, string> ret = new Dictionary<string, string>();

        Assembly assembly = typeInAssembly.Assembly;

        foreach (var res in assembly.GetManifestResourceNames())
        {
            // StartsWith here is culture-sensitive. The key drops the prefix and the one separator
            // after it, so prefix App.Sql with resource App.Sql.Init.sql gives key Init.sql.
            if (res.StartsWith(resPrefix))
            {
                string res_value = ReadEmbededResourse(res, assembly);

                string key = res.Substring(resPrefix.Length + 1); // + 1 the dot

                ret.Add(key, res_value);
            }
        }

        return ret;
    }

    private static string ReadEmbededResourse(string resName, Assembly assembly)
    {
        // GetManifestResourceStream returns null for an unknown name, which makes the StreamReader
        // constructor throw ArgumentNullException. The reader honours a byte-order mark and
        // otherwise decodes as UTF-8.
        using (Stream stream = assembly.GetManifestResourceStream(resName))
        {
            using (StreamReader sr = new StreamReader(stream))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
