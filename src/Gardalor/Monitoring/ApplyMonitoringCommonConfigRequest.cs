/*
 * Carries a monitoring common configuration to one monitor as a command request. The constructor
 * addresses the base request to that single URL, with an empty Guid and credentials built from two
 * empty strings. It also keeps the URL and the configuration for the receiving side to read.
 */
using System;
using System.Runtime.Serialization;
using Gardalor.ClientServer;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Запрос применения общей конфигурации сервера к монитору.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ApplyMonitoringCommonConfigRequest : CommandRequest
    {
        private MonitoringCommonConfig commonConfig;

        /// <summary>
        /// OptionalField lets binary deserialization accept data that lacks this field, in which
        /// case ServerUrl stays null.
        /// </summary>
        [OptionalField]
        public readonly string ServerUrl;

        /// <summary>
        /// Конфигурация.
        /// </summary>
        public MonitoringCommonConfig CommonConfig
        {
            get { return commonConfig; }

            set { commonConfig = value; }
        }
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="serverUrl">URL монитора.</param>
        public ApplyMonitoringCommonConfigRequest(string serverUrl, MonitoringCommonConfig commonConfig)
            : base(new ServerUrls(serverUrl), Guid.Empty, AuthInfo.CreateFromStrings(string.Empty, string.Empty))
        {
            ServerUrl = serverUrl;
            this.commonConfig = commonConfig;
        }
    }
}
