/*
 * Stores the connection and receipt-detection settings of the POS terminal channel as plain fields
 * behind get/set properties, with defaults set in the constructor. Every setter stores its value
 * as given, without checks. GetCopy builds a new instance from the current property values.
 * ToString renders only the address, port and code page.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PosTerminalPlugin.Settings
{
    /// <summary>
    /// Класс настроек информационного канала "POS-терминал"
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    internal class PosTerminalChannelSettings
    {
        /// <summary>
        /// Because of the Serializable attribute, .NET runtime serialization stores these private
        /// fields directly by name, so renaming a field changes what that format writes and reads.
        /// </summary>
        private string _address;
        private int _port;
        private int _codePage;
        private List<string> _receiptStartingSubstrings;
        private List<string> _receiptEndingSubstrings;
        private int _receiptEndingTimeoutSeconds;

        /// <summary>
        /// Ctor.
        /// </summary>
        public PosTerminalChannelSettings()
        {
            _address = "127.0.0.1";
            _port = 1001;
            _codePage = Encoding.UTF8.CodePage;
            _receiptStartingSubstrings = new List<string>();
            _receiptEndingSubstrings = new List<string>();
            _receiptEndingTimeoutSeconds = 120;
        }

        /// <summary>
        /// Адрес POS-терминала
        /// </summary>
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// Порт POS-терминала
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Кодировка POS-терминала
        /// </summary>
        public int CodePage
        {
            get { return _codePage; }
            set { _codePage = value; }
        }

        /// <summary>
        /// Начала фискальных чеков
        /// </summary>
        public List<string> ReceiptStartingSubstrings
        {
            get { return _receiptStartingSubstrings; }
            set { _receiptStartingSubstrings = value; }
        }

        /// <summary>
        /// Концы фискальных чеков
        /// </summary>
        public List<string> ReceiptEndingSubstrings
        {
            get { return _receiptEndingSubstrings; }
            set { _receiptEndingSubstrings = value; }
        }

        /// <summary>
        /// Время ожидания конца фискального чека (в секундах)
        /// </summary>
        public int ReceiptEndingTimeoutSeconds
        {
            get { return _receiptEndingTimeoutSeconds; }
            set { _receiptEndingTimeoutSeconds = value; }
        }

        /// <summary>
        /// Возвращает копию текущих настроек
        /// </summary>
        /// <returns></returns>
        public PosTerminalChannelSettings GetCopy()
        {
            return new PosTerminalChannelSettings
            {
                Address = this.Address,
                Port = this.Port,
                CodePage = this.CodePage,
                ReceiptStartingSubstrings = this.ReceiptStartingSubstrings,
                ReceiptEndingSubstrings = this.ReceiptEndingSubstrings,
                ReceiptEndingTimeoutSeconds = this.ReceiptEndingTimeoutSeconds
            };
        }

        /// <summary>
        /// Преобразовать текущие настройки в строку
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("POS terminal address: {0}:{1}, CodePage = {2}", _address, _port, _codePage);
        }
    }
}
