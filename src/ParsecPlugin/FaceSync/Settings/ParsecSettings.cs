/*
 * Holds serializable Parsec connection settings: secure flag, host, port, login, password and
 * domain, with a default for each and a URL builder. The parameterless constructor chains to the
 * full one with those defaults. Both constructors set Name to the default system name. Id and
 * DefaultSystemNameId carry the same GUID, one as a value and one as text.
 */
using System;
using Newtonsoft.Json;

namespace ParsecPlugin.FaceSync.Settings
{
    [Serializable]
    [JsonObject]
    class ParsecSettings
    {
        public const string DefaultSystemName = "parsec";
        public static Guid Id { get; } = new Guid("A64D2A4C-867B-459F-94C3-9BE0F45681C8");
        public const string DefaultSystemNameId = "A64D2A4C-867B-459F-94C3-9BE0F45681C8";
        const string DefaultHost = "127.0.0.1";
        const int DefaultPort = 10101;
        const string DefaultLogin = "parsec";
        const string DefaultPassword = "parsec";
        const string DefaultDomainName = "SYSTEM";

        public ParsecSettings() :
            this(false, DefaultHost, DefaultPort, DefaultLogin, DefaultPassword, DefaultDomainName)
        {
        }

        public ParsecSettings(bool isSecureConnectionEnabled, string host, int port, string login, string password, string domain)
        {
            // Name is not a constructor argument, so every instance built here starts with the
            // default system name.
            Name = DefaultSystemName;
            IsSecureConnectionEnabled = isSecureConnectionEnabled;
            Host = host;
            Port = port;
            Login = login;
            Password = password;
            Domain = domain;
        }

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

        [JsonProperty("domain", Order = -1)]
        public string Domain { get; internal set; }

        public string Name { get; internal set; }

        /// <summary>
        /// Настройка по умолчанию
        /// </summary>
        public static ParsecSettings DefaultSettings
        {
            // Returns a new instance on each read, so one caller changing its copy through the
            // internal setters does not affect any other.
            get { return new ParsecSettings(); }
        }

        public string GetUrl()
        {
            var protocol = IsSecureConnectionEnabled ? "https" : "http";
            return $"{protocol}://{Host}:{Port}";
        }
    }
}
