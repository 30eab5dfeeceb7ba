/*
 * Carries the outcome of an XML query and renders it as an XML document string. The outcome covers
 * the query name, a success flag, a message and optional extra key-value fields. The creation time
 * is captured in UTC when the object is built and is written out in both UTC and local form. Extra
 * fields can be set as a whole or added one at a time through AddField.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System;

namespace Gardalor.ClientServer.XmlProcessors
{
	/// <summary>
	/// Класс определяющий структуру ответа
	/// </summary>
    [Serializable]
    [GardalorSerializable]
    public class XmlQueryResult
	{
		#region Properties
		private string queryName;

		/// <summary>
        /// Название запроса
		/// </summary>
        public string QueryName
		{
            get { return this.queryName; }
			set { this.queryName = value; }
		}


        private bool isOk;
		/// <summary>
        /// Признак успешной обработки запроса
		/// </summary>
        public bool IsOk
        {
            get { return this.isOk; }
            set { this.isOk = value; }
        }
		
		
        private string msg;
		/// <summary>
		/// Сообщение с результатом обработки запроса
		/// </summary>
        public string Msg
        {
            get { return this.msg; }
            set { this.msg = value; }
        }


        private Dictionary<string, string> additionalFields;
        /// <summary>
        /// Список дополнительных значений ответа. 
        /// </summary>
        public Dictionary<string, string> AdditionalFields
        {
            get { return this.additionalFields; }
            set { this.additionalFields = value; }
        }

		#endregion

        /// <summary>
        /// Field initializers run before the constructor body, so this holds the moment the result
        /// was created.
        /// </summary>
        private DateTime queryTime = DateTime.UtcNow;

        #region Методы

        public XmlQueryResult(string queryName, bool isOk, string msg, Dictionary<string, string> additionalFields)
        {
            this.queryName = queryName;
            this.isOk = isOk;
            this.msg = msg;
            this.additionalFields = additionalFields;
        }

        /// <summary>
        /// Добавляет пару ключ - значение в список дополнительных параметров.
        /// </summary>
        /// <param name="key">Название параметра.</param>
        /// <param name="value">Значение.</param>
        public void AddField(string key, string value)
        {
            // The dictionary is created on first use, and Add throws ArgumentException on a
            // duplicate key.
            if (additionalFields == null)
                additionalFields = new Dictionary<string, string>();

            additionalFields.Add(key, value);
        }

        /// <summary>
        /// Сериализует объект.
        /// </summary>
        public override string ToString()
        {
            XElement result = new XElement("result");

            result.Add(new XElement("query_name", queryName));
            result.Add(new XElement("query_result", isOk ? "Ok" : "Error"));
            result.Add(new XElement("query_msg", msg));
            // Both times are written as day, month, year and then 24-hour time, with dots and
            // colons as separators.
            result.Add(new XElement("query_time", queryTime.ToString("dd.MM.yyyy HH:mm:ss")));
            result.Add(new XElement("query_time_local", queryTime.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss")));
            if (additionalFields != null)
                foreach (var param in additionalFields)
                    result.Add(new XElement(param.Key.ToString(), param.Value.ToString()));
            
            // XElement.ToString writes no declaration, so the declaration is prepended here.
            return @"<?xml version=""1.0"" encoding=""utf-8"" ?>" + result.ToString();
        }

        #endregion
    }
}
