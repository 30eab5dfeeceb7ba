/*
 * Holds the Orion connection settings that the settings view round-trips through JSON, plus a
 * fixed system name and identifier. The parameterless constructor fills in local defaults, and
 * GetUrl joins the secure flag, host and port into a base address.
 */
using System;
using Newtonsoft.Json;

namespace OrionPlugin.FaceSync.Settings
{
    [JsonObject]
    [Serializable]
    internal class OrionSettings
    {
        public const string DefaultSystemName = "orion";

        public const string DefaultSystemNameId = "F8346B43-965A-4B76-91F6-AD2CC606EFF6";

        private const string DefaultHost = "127.0.0.1";
        private const int DefaultPort = 8090;
        private const string DefaultLogin = "root";
        private const string DefaultPassword = "";

        /// <summary>
        /// This is parsed once from the same constant that every instance's Id receives, so the two
        /// always compare equal.
        /// </summary>
        public static Guid SynchronizationId { get; } = new Guid(DefaultSystemNameId);

        public OrionSettings() : this(false, DefaultHost, DefaultPort, DefaultLogin, DefaultPassword)
        {}

        public OrionSettings(bool isSecureConnectionEnabled, string host, int port, string login, string password)
        {
            // Id and Name ignore the constructor arguments, so every instance carries the same
            // system identity.
            Id = new Guid(DefaultSystemNameId);
            Name = DefaultSystemName;
            IsSecureConnectionEnabled = isSecureConnectionEnabled;
            Host = host;
            Port = port;
            Login = login;
            Password = password;
        }

        public string Name { get; internal set; }

        public Guid Id { get; internal set; }

        /// <summary>
        /// Lowercase JSON names decouple the stored keys from the C# property names.
        /// </summary>
        [JsonProperty("secure", Order = -1)]
        public bool IsSecureConnectionEnabled { get; internal set; }

        [JsonProperty("host", Order = -1)]
        public string Host { get; internal set; }

        [JsonProperty("port", Order = -1)]
        public int Port { get; internal set; }

        [JsonProperty("login", Order = -1)]
        public string Login { get; internal set; }

        [JsonProperty("password", Order = -1)]
        public string Password { get; internal set; }

        public string GetUrl()
        {
            string scheme = IsSecureConnectionEnabled ? "https" : "http";
            string url = $"{scheme}://{Host}:{Port}";
            return url;
        }
    }
}
