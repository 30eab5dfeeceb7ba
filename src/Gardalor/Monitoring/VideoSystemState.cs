/*
 * Holds the state of the whole video surveillance system as a map from a string key to each
 * server's VideoServerState, which callers fill through the public serverStates field. ToString
 * passes the object through XmlSerializer into an in-memory stream and reads the result back as a
 * UTF-8 string for debugging.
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
    /// Состояние системы видеонаблюдения.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class VideoSystemState
    {
        /// <summary>
        /// Состояния серверов.
        /// </summary>
        public Dictionary<string, VideoServerState> serverStates = new Dictionary<string, VideoServerState>();

        #region Конструкторы.

        /// <summary>
        /// Leaves serverStates as the empty dictionary created by its initializer.
        /// </summary>
        public VideoSystemState()
        {
        }
        #endregion

        #region отладка
        public override string ToString()
        {
            string xmlString = "";
            XmlSerializer ser = new XmlSerializer(typeof(VideoSystemState));
            using (MemoryStream memStream = new MemoryStream())
            {
                ser.Serialize(memStream, this);
                // The stream is rewound before reading; otherwise the reader would start at the
                // end and return an empty string.
                memStream.Position = 0;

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
