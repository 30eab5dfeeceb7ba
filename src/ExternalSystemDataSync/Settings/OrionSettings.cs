/*
 * Legacy settings for an Orion connection, kept for reading old saved settings. Every constructor
 * stamps the fixed id and name that the converter matches on. The internal setters marked with
 * JsonProperty let Json.NET overwrite any fields present in the JSON after the converter has
 * created a default instance.
 */
using System;
using Gardalor;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Settings
{
    /// <summary>
    /// Used only to deserialize old settings
    /// </summary>
    [AlarusSerializable]
    [Obsolete("Used only to deserialize old settings from 3.3")]
    [JsonObject]
    [Serializable]
    internal class OrionSettings : ExternalSystemSettings
    {

        public const string DefaultSystemName = "orion";
        /// <summary>
        /// Parsed with new Guid both here and in the converter, so it must stay a valid Guid
        /// string.
        /// </summary>
        public const string DefaultSystemNameId = "F8346B43-965A-4B76-91F6-AD2CC606EFF6";

        private const string DefaultHost = "127.0.0.1";
        private const int DefaultPort = 8090;
        private const string DefaultLogin = "root";
        private const string DefaultPassword = "";

        /// <inheritdoc />
        public OrionSettings() : this(false, DefaultHost, DefaultPort, DefaultLogin, DefaultPassword)
        {
        }

        /// <summary>
        /// Id and Name are assigned from the constants whatever arguments are passed.
        /// </summary>
        public OrionSettings(bool isSecureConnectionEnabled, string host, int port, string login,
            string password)
        {
            Id = new Guid(DefaultSystemNameId);
            Name = DefaultSystemName;
            IsSecureConnectionEnabled = isSecureConnectionEnabled;
            Host = host;
            Port = port;
            Login = login;
            Password = password;
        }


        /// <inheritdoc />
        public sealed override string Name { get; internal set; }

        /// <inheritdoc />
        public sealed override Guid Id { get; internal set; }

        /// <inheritdoc />
        [JsonProperty("secure", Order = -1)]
        public bool IsSecureConnectionEnabled { get; internal set; }

        /// <inheritdoc />
        [JsonProperty("host", Order = -1)]
        public string Host { get; internal set; }


        /// <inheritdoc />
        [JsonProperty("port", Order = -1)]
        public int Port { get; internal set; }

        /// <inheritdoc />
        [JsonProperty("login", Order = -1)]
        public string Login { get; internal set; }

        /// <inheritdoc />
        [JsonProperty("password", Order = -1)]
        public string Password { get; internal set; }
    }
}
