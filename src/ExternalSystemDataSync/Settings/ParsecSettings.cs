/*
 * Legacy settings for a Parsec connection, used only to read old saved settings; it mirrors the
 * Orion class and adds a domain. Both constructors stamp the fixed id and name that the converter
 * matches on. After the converter creates a default instance, Json.NET fills the
 * JsonProperty-marked internal setters from the JSON, so any absent fields keep their defaults.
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
    internal class ParsecSettings : ExternalSystemSettings
    {
        public const string DefaultSystemName = "parsec";

        /// <summary>
        /// Must parse as a Guid, because the constructor and the converter both pass it to new
        /// Guid.
        /// </summary>
        public const string DefaultSystemNameId = "A64D2A4C-867B-459F-94C3-9BE0F45681C8";

        private const string DefaultHost = "127.0.0.1";
        private const int DefaultPort = 10101;
        private const string DefaultLogin = "parsec";
        private const string DefaultPassword = "parsec";
        private const string DefaultDomainName = "SYSTEM";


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

        /// <inheritdoc />

        [JsonProperty("domain", Order = -1)]
        public string Domain { get; internal set; }

        public ParsecSettings() : this(false, DefaultHost, DefaultPort, DefaultLogin, DefaultPassword,
                DefaultDomainName)
        {
        }

        /// <summary>
        /// Id and Name come from the constants, not from the arguments.
        /// </summary>
        public ParsecSettings(bool isSecureConnectionEnabled, string host, int port, string login, string password, string domain)
        {
            Id = new Guid(DefaultSystemNameId);
            Name = DefaultSystemName;
            IsSecureConnectionEnabled = isSecureConnectionEnabled;
            Host = host;
            Port = port;
            Login = login;
            Password = password;
            Domain = domain;
        }

        /// <summary>
        /// Creates a new default instance on every read.
        /// </summary>
        public static ParsecSettings DefaultSettings => new ParsecSettings();

        /// <inheritdoc />
        public sealed override string Name { get; internal set; }

        /// <inheritdoc />
        public sealed override Guid Id { get; internal set; }
    }
}
