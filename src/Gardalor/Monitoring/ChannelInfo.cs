using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using Gardalor.Config;
using Gardalor.IpDevices;

namespace Gardalor.Monitoring
{
    [Serializable]
    [GardalorSerializable]
    public class ChannelInfo
    {
        #region Внутренние поля

        private string _name;
        private string _ip;
        private bool _isUnknownState = true;
        private Dictionary<ChFuncTypes, ChFuncStates> _funcStatesByVS = new Dictionary<ChFuncTypes, ChFuncStates>();
        private Dictionary<ChFuncTypes, ChFuncStates> _funcStatesByMon = new Dictionary<ChFuncTypes, ChFuncStates>();
        private int _numBreaksConnection;
        private int _channelNum;
        private List<int> _ioInputStates = new List<int>(8);
        private Dictionary<int, DvrHddInfo> _dvrHddInfo = new Dictionary<int, DvrHddInfo>();

        [OptionalField]
        public DeviceCapabilities _deviceCapabilities;
        #endregion

        #region Свойства

        /// <summary>
        /// Id канала.
        /// </summary>
        public Guid ChannelId { get; set; }

        /// <summary>
        /// Внутренний Id сервера.
        /// </summary>
        public Guid ServerId { get; set; }

        /// <summary>
        /// Url сервера.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Название канала.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Название модели.
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// IP-адрес.
        /// </summary>
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        /// <summary>
        /// Признак, неизвестно или нет состояние канала.
        /// </summary>
        public bool IsUnknownState
        {
            get { return _isUnknownState; }
            set { _isUnknownState = value; }
        }

        /// <summary>
        /// Высота картинки.
        /// </summary>
        public int FrameHeight { get; set; }

        /// <summary>
        /// Ширина картинки.
        /// </summary>
        public int FrameWidth { get; set; }

        /// <summary>
        /// Состояния функций канала с точки зрения видеовиджетов, переданое с сервера.
        /// </summary>
        public Dictionary<ChFuncTypes, ChFuncStates> FuncStatesByVS
        {
            get { return _funcStatesByVS; }
            set { _funcStatesByVS = value; }
        }

        /// <summary>
        /// Состояния функций канала с точки зрения монитора, посчитанное по локальным интервалам
        /// для каждой функции канала.
        /// </summary>
        public Dictionary<ChFuncTypes, ChFuncStates> FuncStatesByMon
        {
            get { return _funcStatesByMon; }
            set { _funcStatesByMon = value; }
        }

        /// <summary>
        /// Вернуть состояние запрашиваемой функции.
        /// </summary>
        /// <param name="funcType">Необходимая функция</param>
        /// <returns>Состояние</returns>
        public ChFuncStates GetFuncState(ChFuncTypes funcType)
        {
            return (FuncStatesByVS[funcType] == ChFuncStates.Error || FuncStatesByMon[funcType] == ChFuncStates.Error)
                ? ChFuncStates.Error
                : (FuncStatesByMon[funcType] != ChFuncStates.Unknown)
                    ? FuncStatesByMon[funcType]
                    : FuncStatesByVS[funcType];
        }

        /// <summary>
        /// Проверяет, не в ошибке ли функция.
        /// </summary>
        /// <param name="funcType">
        /// Функция канала.
        /// </param>
        /// <returns>
        /// <value>True</value>, если в ошибке.
        /// </returns>
        public bool IsFuncError(ChFuncTypes funcType)
        {
            return GetFuncState(funcType) == ChFuncStates.Error;
        }

        /// <summary>
        /// Проверяет, не в порядке ли функция.
        /// </summary>
        /// <param name="funcType">
        /// Функция канала.
        /// </param>
        /// <returns>
        /// <value>True</value>, если в порядке.
        /// </returns>
        public bool IsFuncOk(ChFuncTypes funcType)
        {
            return GetFuncState(funcType) == ChFuncStates.Ok;
        }

        /// <summary>
        /// Проверяет, отключена ли функция.
        /// </summary>
        /// <param name="funcType">
        /// Функция канала.
        /// </param>
        /// <returns>
        /// <value>True</value>, если отключена.
        /// </returns>
        public bool IsFuncOff(ChFuncTypes funcType)
        {
            return GetFuncState(funcType) == ChFuncStates.Off;
        }

        /// <summary>
        /// Проверяет, не находится ли канал в ошибке по какой либо функции.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                foreach (ChFuncTypes func in Enum.GetValues(typeof(ChFuncTypes)))
                {
                    if (GetFuncState(func) == ChFuncStates.Error)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Количество пропусков соединения.
        /// </summary>
        public int NumBreaksConnection
        {
            get { return _numBreaksConnection; }
            set { _numBreaksConnection = value; }
        }

        /// <summary>
        /// Последнее время запроса движения. Если никогда не запрашивалась - DateTime.MinValue.
        /// В случае, когда движение не поддерживается (MultiChannelServer), не имеет смысла.
        /// </summary>
        public DateTime LastMDTime { get; set; }

        /// <summary>
        /// Это видеосервер?
        /// </summary>
        public bool IsVideoServer { get; set; }

        /// <summary>
        /// Номер канала, если режиме свитчера/регистратора.
        /// </summary>
        public int ChannelNum
        {
            get
            {
                return _channelNum;
            }

            set
            {
                _channelNum = value;
            }
        }

        /// <summary>
        /// Состояния входов модулей ввода/вывода для этого канала. Нумерация с 0.
        /// </summary>
        public List<int> IOInputStates
        {
            get
            {
                return _ioInputStates;
            }

            set
            {
                _ioInputStates = value;
            }
        }

        /// <summary>
        /// Это регистратор?
        /// </summary>
        public bool IsDvrChannel { get; set; }

        /// <summary>
        /// Информация о диске.
        /// </summary>
        public Dictionary<int, DvrHddInfo> DvrHddInfo
        {
            get
            {
                return this._dvrHddInfo;
            }

            set
            {
                this._dvrHddInfo = value;
            }
        }

        public DeviceCapabilities DeviceCapabilities
        {
            get
            {
                return _deviceCapabilities;
            }

            set
            {
                _deviceCapabilities = value;
            }
        }

        /// <summary>
        /// Проверяет находится ли видеосервер модулей ввода/вывода в ошибке
        /// </summary>
        public bool IsIOError
        {
            get
            {
                bool isIOError = false;
                foreach (int inpState in _ioInputStates)
                {
                    if (inpState == 1)
                    {
                        isIOError = true;
                        break;
                    }
                }

                return isIOError;
            }
        }

        /// <summary>
        /// Проверяет находятся ли диски регистраторов в ошибке
        /// </summary>
        public bool IsDvrHddError
        {
            get
            {
                bool isDvrHddError = false;
                foreach (DvrHddInfo dvrHddInfo in _dvrHddInfo.Values)
                {
                    if (dvrHddInfo.StatusDvrHardDisk != 0)
                    {
                        isDvrHddError = true;
                        break;
                    }
                }

                return isDvrHddError;
            }
        }
        #endregion

        #region Конструкторы

        public ChannelInfo(SecChannel secCh, Guid serverId, string serverUrl)
        {
            ChannelId = secCh.Id;
            Name = secCh.Name;
            Ip = secCh.Ip;
            ServerId = serverId;
            ServerUrl = serverUrl;

            // Начивка штуки для свитчеров/регистраторов
            if (IsDvrChannel = secCh.IsMultiChannelServer)
            {
                ChannelNum = secCh.ChannelNum;
                IsVideoServer = CheckIsVideoServer(secCh.DevTypeId);
            }

            BrandName = GetBrandName(secCh.DevTypeId);

            for (int i = 0; i < 8; i++)
            {
                _ioInputStates.Add(0);
            }

            foreach (ChFuncTypes funcType in Enum.GetValues(typeof(ChFuncTypes)))
            {
                _funcStatesByMon.Add(funcType, ChFuncStates.Unknown);
                _funcStatesByVS.Add(funcType, ChFuncStates.Unknown);
            }

            FuncStatesByMon[ChFuncTypes.IO] = secCh.IsIOProcessingOn
                                                  ? ChFuncStates.Unknown
                                                  : ChFuncStates.Off;
        }
        #endregion
        
        /// <summary>
        /// Определить, видеосервер (не регистратор) или нет по типу устройства
        /// </summary>
        public static bool CheckIsVideoServer(Guid devTypeId)
        {
            return ((long)DeviceTypes.SupportedDeviceTypes[devTypeId].Capabilities & (long)DeviceCapability.MultiChannelServer) == 0;
        }

        /// <summary>
        /// Получить имя устройства по его Id
        /// </summary>
        public static string GetBrandName(Guid id)
        {
            foreach (string brandName in DeviceTypes.TypesByBrand.Keys)
            {
                if (DeviceTypes.TypesByBrand[brandName].Contains(id))
                {
                    return brandName;
                }
            }
            return string.Empty;
        }

        #region отладка
        public override string ToString()
        {
            string xmlString = "";
            XmlSerializer ser = new XmlSerializer(typeof(ChannelInfo));
            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
            {
                ser.Serialize(memStream, this);
                memStream.Position = 0;

                using (System.IO.StreamReader reader = new System.IO.StreamReader(memStream, Encoding.UTF8))
                {
                    xmlString = reader.ReadToEnd();
                }
            }
            return xmlString;
        }
        #endregion
    }
}
