/*
 * Defines serializable payload types for monitoring messages. WorkstationInfo combines the
 * server's identity and address, the agent's UTC time, machine statistics in ComputerInfo and the
 * server's own monitoring info. ComputerInfo holds CPU and RAM figures plus a list of
 * NetworkAdapterInfo entries. SerializedDataWithAuth pairs a login and password with any payload.
 */
using System;
using System.Collections.Generic;
using Gardalor.Monitoring;

namespace SylaFen.Json
{
    [Serializable]
    public class ComputerInfo
    {
        public double Cpu { get; set; }
        public double RamMb { get; set; }
        public double TotalRamMb { get; set; }
        /// <summary>
        /// May be null unless the code that fills it assigns a list.
        /// </summary>
        public List<NetworkAdapterInfo> Adapters { get; set; }
    }

    [Serializable]
    public class WorkstationInfo
    {
        /// <summary>
        /// Идентификатор сервера Brirarel.
        /// </summary>
        public Guid ServerId { get; set; }

        /// <summary>
        /// Название сервера Brirarel.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Адрес, по которому доступен сервер Brirarel.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Время агента (UTC).
        /// </summary>
        public DateTime TimeUtc{ get; set; }

        /// <summary>
        /// Статистика машины пользователя.
        /// </summary>
        public ComputerInfo ComputerInfo { get; set; }

        /// <summary>
        /// Информация о сервере.
        /// </summary>
        public ServerMonitoringInfo ServerInfo { get; set; }
    }

    [Serializable]
    public class SerializedDataWithAuth<T>
    {
        public string Login { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Данные для передачи.
        /// </summary>
        public T Data { get; private set; }

        public SerializedDataWithAuth(string login, string password, T data)
        {
            Login = login;
            Password = password;
            Data = data;
        }
    }

    [Serializable]
    public class NetworkAdapterInfo
    {
        public string Name { get; private set; }
        public double Max { get; private set; }
        public double Current { get; private set; }

        public NetworkAdapterInfo(string name, double max, double current)
        {
            Name = name;
            Max = max;
            Current = current;
        }
    }
}
