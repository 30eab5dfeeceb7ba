/*
 * Connection settings for a module, built through the single constructor because every property is
 * get-only. Only the login, password and module name come from the caller; the host, port and
 * secure flag are always set to fixed defaults.
 */
using System;
using Gardalor;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Settings
{
    
    [AlarusSerializable]
    [JsonObject]
    [Serializable]
    public class ModuleSettings
    {
        public const string DefaultHost = "127.0.0.1";
        public const int DefaultPort = 8080;
        public const bool DefaultIsSecureConnection = false;
        private const string DefaultLogin = "root";
        private const string DefaultPassword = "";
        private const ModuleName DefaultModuleName = ModuleName.FaceModuleLight;

        public ModuleSettings(string login, string password, ModuleName moduleName)
        {
            Host = DefaultHost;
            Port = DefaultPort;
            Login = login;
            Password = password;
            ModuleName = moduleName;
            IsSecureConnectionEnabled = false;
        }
        
        /// <inheritdoc />
        [JsonProperty("secure", Order = -1)]
        [Obsolete("Начиная с версии 3.4 на сервере игнориуются")]
        public bool IsSecureConnectionEnabled { get;}

        /// <inheritdoc />
        [JsonProperty("host", Order = -1)]
        [Obsolete("Начиная с версии 3.4 на сервере игнориуются")]
        public string Host { get; }

        /// <inheritdoc />
        [JsonProperty("port", Order = -1)]
        [Obsolete("Начиная с версии 3.4 на сервере игнориуются")]
        public int Port { get; }

        /// <inheritdoc />
        [JsonProperty("login", Order = -1)]
        public string Login { get; }

        /// <inheritdoc />
        [JsonProperty("password", Order = -1)]
        public string Password { get; }

        /// <inheritdoc />
        [JsonProperty("module", Order = -1)]
        public ModuleName ModuleName { get; }

        /// <summary>
        /// Returns a new instance on each read, with the default login and password and the
        /// FaceModuleLight module.
        /// </summary>
        public static ModuleSettings DefaultSettings => new ModuleSettings(
            DefaultLogin, DefaultPassword, DefaultModuleName);
    }
}
