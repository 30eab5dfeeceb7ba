/*
 * Holds one video server's monitoring snapshot: its identity, its address, the channel states
 * keyed by channel Guid, the recorder information keyed by string, and extended server
 * information. The URL is fixed at construction, and the host and port are parsed from it once at
 * that point. ServerUrl, ServerIp and ServerPort have no setters, so they always agree with each
 * other. The two dictionaries are public fields that callers fill directly. ToString passes the
 * object through XmlSerializer to produce a debugging string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Gardalor.ClientServer;
using System.IO;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Состояние видеосервера.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class VideoServerState
    {
        #region Внутренние поля и их проводники

        /// <summary>
        /// Settable through the ServerId property; the three address fields below are assigned only
        /// in the constructor.
        /// </summary>
        private Guid _serverId;
        private string _serverName;
        private string _serverUrl;
        private string _serverIp;
        private int _serverPort;

        #endregion

        /// <summary>
        /// Состояния каналов на сервере.
        /// </summary>
        public Dictionary<Guid, ChannelInfo> ChannelsInformation = new Dictionary<Guid, ChannelInfo>();

        /// <summary>
        /// Состояния дисков регистраторов.
        /// </summary>
        public Dictionary<string, DvrInfo> DvrsInformation = new Dictionary<string, DvrInfo>();

        /// <summary>
        /// Информация о сервере.
        /// </summary>
        public ServerInfoEx ServerInformation { get; set; }
        
        /// <summary>
        /// Id сервера.
        /// </summary>
        public Guid ServerId
        {
            get
            {
                return _serverId;
            }
            set
            {
                _serverId = value;
            }
        }

        /// <summary>
        /// Имя сервера.
        /// </summary>
        public string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                _serverName = value;
            }
        }

        /// <summary>
        /// URL (www://ip:port) сервера.
        /// </summary>
        public string ServerUrl
        {
            // Getter-only, so XmlSerializer leaves it out of ToString's output; its value comes
            // only from the constructor argument.
            get { return _serverUrl; }
        }

        /// <summary>
        /// IP-адрес сервера.
        /// </summary>
        public string ServerIp
        {
            get { return _serverIp; }
        }

        /// <summary>
        /// Порт, на котором "сидит" сервер.
        /// </summary>
        public int ServerPort
        {
            get { return _serverPort; }
        }

        #region Конструкторы.

        /// <summary>
        /// Конструктор, который принимает URL, представляющий из себя строку следующего формата: "www://ip[:port]"
        /// </summary>
        public VideoServerState(string url)
        {
            _serverUrl = url;
            // Host and port are derived once here, so they never drift from ServerUrl, which
            // cannot be reassigned later.
            _serverIp = Gardalor.Util.UrlHelper.GetHostFromUrl(url);
            // 8080 is passed as the fallback port for URLs without one, matching the optional port
            // in the documented format.
            _serverPort = Gardalor.Util.UrlHelper.GetPortFromUrl(url, 8080);
        }
        #endregion

        #region отладка
        public override string ToString()
        {
            string xmlString = "";
            XmlSerializer ser = new XmlSerializer(typeof(VideoServerState));
            using (MemoryStream memStream = new MemoryStream())
            {
                // Serializing into a MemoryStream keeps the whole XML text in memory before it is
                // read back.
                ser.Serialize(memStream, this);
                // The stream is rewound so the reader starts at the first byte that was written
                // and does not read an empty tail.
                memStream.Position = 0;

                // The text is read back as UTF-8, which is the encoding XmlSerializer writes to a
                // stream by default.
                using (StreamReader reader = new StreamReader(memStream, Encoding.UTF8))
                {
                    xmlString = reader.ReadToEnd();
                }
            }
            return xmlString;
        }
        #endregion
    }
}
