using System;
using Gardalor.ClientServer;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Запрос состояния системы видеонаблюдения монитору.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class MonitoringSystemStateRequest : SingleObjectRequest
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="serverUrl">URL монитора.</param>
        public MonitoringSystemStateRequest(string serverUrl)
            : base(new ServerUrls(serverUrl), Guid.Empty, AuthInfo.CreateFromStrings(string.Empty, string.Empty))
        {
        }
    }
}
