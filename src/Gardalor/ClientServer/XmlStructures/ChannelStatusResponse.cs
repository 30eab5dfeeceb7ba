using System;
using System.Collections.Generic;
using Gardalor.Util;

using xml = System.Xml.Serialization;


namespace Gardalor.ClientServer.XmlStructures
{
    /// <summary>
    /// Статусы каналов
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ChannelStatusResponse
    {
        public static ChannelStatusResponse Empty => new ChannelStatusResponse();

        /// <summary>
        /// Код ошибки
        /// </summary>
        public int ErrorCode = 1;

        /// <summary>
        /// Статусы каналов
        /// </summary>
        [xml.XmlArray("Statuses")]
        public List<ChannelStatus> Statuses = new List<ChannelStatus>();
    }

    /// <summary>
    /// Статус канала
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [xml.XmlType(TypeName = "ChannelStatus")]
    public class ChannelStatus
    {
        private Guid _id;

        private bool _isRecording;

        /// <summary>
        /// Есть ли канал
        /// </summary>
        private bool _isExist;

        private bool _isConError;

        /// <summary>
        /// Id канала
        /// </summary>
        [xml.XmlAttribute("ChannelId")]
        public Guid ChannelId
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Идет ли запись канала
        /// </summary>
        [xml.XmlAttribute("IsRecording")]
        public bool IsRecording
        {
            get { return _isRecording; }
            set { _isRecording = value; }
        }

        /// <summary>
        /// Есть ли канал
        /// </summary>
        [xml.XmlAttribute("IsExist")]
        public bool IsExist
        {
            get { return _isExist; }
            set { _isExist = value; }
        }

        /// <summary>
        /// Есть ли ошибка с подключением в видеоисточнике
        /// </summary>
        [xml.XmlAttribute("IsConError")]
        public bool IsConError
        {
            get { return _isConError; }
            set { _isConError = value; }
        }

        public ChannelStatus() { }

        public ChannelStatus(Guid channelId, bool status, bool isConError, bool isExist = true)
        {
            _id = channelId;
            _isRecording = status;
            _isConError = isConError;
            _isExist = isExist;
        }
    }


}
