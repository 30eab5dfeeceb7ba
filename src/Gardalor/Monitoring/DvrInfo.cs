using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Информация о регистраторах на сервере.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class DvrInfo
    {
        /// <summary>
        /// URL адрес регистратора.
        /// </summary>
        public string DvrUrl
        {
            get
            {
                return this.dvrUrl;
            }
            set
            {
                this.dvrUrl = value;
            }
        }

        /// <summary>
        /// Название регистратора.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Это видеосервер?
        /// </summary>
        public bool IsVideoServer
        {
            get
            {
                return isVideoServer;
            }

            set
            {
                isVideoServer = value;
            }
        }

        /// <summary>
        /// Состояния каналов регистратора.
        /// </summary>
        public Dictionary<Guid, ChannelInfo> channelsStates;

        /// <summary>
        /// Информация о дисках регистратора.
        /// </summary>
        public Dictionary<int, DvrHddInfo> HddInfo
        {
            get
            {
                return this.hddInfo;
            }

            set
            {
                this.hddInfo = value;
            }
        }

        private string dvrUrl = string.Empty;
        private string name;
        private bool isVideoServer;
        private Dictionary<int, DvrHddInfo> hddInfo = new Dictionary<int, DvrHddInfo>();
        
        /// <summary>
        /// Создает новый экземпляр DvrInfo.
        /// </summary>
        /// <param name="url">
        /// URL адрес регистратора.
        /// </param>
        public DvrInfo(string url)
        {
            this.dvrUrl = url;
            this.channelsStates = new Dictionary<Guid, ChannelInfo>();
        }
    }
}
