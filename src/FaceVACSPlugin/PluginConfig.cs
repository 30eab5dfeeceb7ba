/*
 * Holds the plugin's settings in one static Config object. It is read from a binary file in the
 * application folder when PluginConfig is first touched, and SaveConfig writes it back. Load and
 * save log any exception and return normally, so a missing or unreadable file leaves the defaults
 * or the earlier values in place. Loading goes through ConfigBinder, which resolves a type named
 * in the stream only if it comes from this plugin's assembly or a few core assemblies and has an
 * allowed shape.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using FaceVACSPlugin.Database;
using FaceVACSPlugin.Log;

using System.Runtime.Serialization.Formatters.Binary;

namespace FaceVACSPlugin
{
    [Serializable]
    public class CatalogConfig
    {
        public int RecordsPerPage;
    }

    [Serializable]
    public class ObserveConfig
    {
        public int RecordsPerPage;
        public DBFilterRT Filter = new DBFilterRT();
    }

    [Serializable]
    public class ArchiveConfig
    {
        public int RecordsPerPage;
        public DBFilterARC Filter = new DBFilterARC();
    }

    [Serializable]
    public class Config
    {
        public CatalogConfig CatalogConfig = new CatalogConfig();
        public ObserveConfig ObserveConfig = new ObserveConfig();
        public ArchiveConfig ArchiveConfig = new ArchiveConfig();
        /// <summary>
        /// New configs start in OnlyRecognized mode; a loaded file replaces this along with every
        /// other field.
        /// </summary>
        public InterceptModes InterceptMode = InterceptModes.OnlyRecognized;
    }

    public static class PluginConfig
    {
        private static string configName = "FaceVACSPlugin.conf";

        public static Config Config = new Config();

        static PluginConfig()
        {
            LoadConfig();
        }

        public static void SaveConfig()
        {
            try
            {
                lock (Config)
                {
                    // FileMode.Create replaces any existing file at this path.
                    using (var stream = new FileStream(Common.AppPath + @"/" + configName, FileMode.Create))
                    {                        
                        BinaryFormatter binFormatter = new BinaryFormatter();
                        binFormatter.Serialize(stream, Config);
                    }
                }
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogException(ex, string.Empty);
            }
        }

        public static void LoadConfig()
        {
            try
            {
                lock (Config)
                {
                    string filePath = Common.AppPath + @"/" + configName;
                    if (File.Exists(filePath))
                    {
                        using (var stream = new FileStream(filePath, FileMode.Open))
                        {
                            BinaryFormatter binFormatter = new BinaryFormatter();
                            binFormatter.Binder = new ConfigBinder();
                            // If the stream's root object is not a Config, the as cast leaves
                            // Config null.
                            Config = binFormatter.Deserialize(stream) as Config;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogException(ex, string.Empty);
            }
        }

        /// <summary>
        /// Разрешает при чтении настроек только типы плагина и простые типы .NET
        /// </summary>
        private sealed class ConfigBinder : SerializationBinder
        {
            private static readonly string[] allowedAssemblies =
            {
                typeof(Config).Assembly.GetName().Name,
                "mscorlib",
                "System",
                "System.Core"
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the simple name is compared, so any version or key of a listed assembly
                // passes this first check.
                string name = new AssemblyName(assemblyName).Name;
                if (Array.IndexOf(allowedAssemblies, name) < 0)
                    throw new SerializationException(typeName);
                // Plugin types are looked up directly in the plugin assembly; others go through
                // Type.GetType with the full assembly name, and a null result there leads to the
                // exception below.
                Type type = name == typeof(Config).Assembly.GetName().Name
                    ? typeof(Config).Assembly.GetType(typeName)
                    : Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException(typeName);
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type; for example, int[][] recurses twice
                // down to int, which is primitive.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                {
                    Type def = type.GetGenericTypeDefinition();
                    // Generic types pass only as List<>, Nullable<> or a plugin-defined generic,
                    // and every type argument must pass too: List<Guid> passes,
                    // Dictionary<string,int> does not.
                    if (def.Assembly != typeof(Config).Assembly && def != typeof(List<>) && def != typeof(Nullable<>))
                        return false;
                    return Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
                }
                // Enums pass from any of the listed assemblies, not just the plugin's.
                return type.Assembly == typeof(Config).Assembly || type.IsPrimitive || type.IsEnum
                    || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                    || type == typeof(TimeSpan) || type == typeof(Guid);
            }
        }
    }
}
