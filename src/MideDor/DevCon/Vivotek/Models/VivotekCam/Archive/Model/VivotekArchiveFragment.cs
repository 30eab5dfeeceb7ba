/*
 * XML-serializable archive slice: the sliceStart and sliceEnd elements are read and written as
 * strings in one fixed pattern and kept as DateTime values for ToArchiveFragment.
 */
using System;
using System.Globalization;
using Gardalor.IpDevices.Storage.Archive;
using System.Xml.Serialization;

namespace MideDor.DevCon.Vivotek.Models.VivotekCam.Archive.Model
{
    [Serializable]
    public class VivotekArchiveFragment
    {
        private const string DataFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
        /// <summary>
        /// XmlIgnore keeps the DateTime properties out of the XML; the serializer reaches them only
        /// through the string properties, whose setters parse.
        /// </summary>
        [XmlIgnore]
        public DateTime StartTime { get; private set; }

        [XmlElement("sliceStart")]
        public string StartTimeString
        {
            get
            {
                return StartTime.ToString(DataFormat);
            }
            set
            {
                StartTime = ParseDateTimeString(value);
            }
        }

        [XmlIgnore]
        public DateTime EndTime { get; private set; }

        [XmlElement("sliceEnd")]
        public string EndTimeString
        {
            get
            {
                return EndTime.ToString(DataFormat);
            }
            set
            {
                // An empty sliceEnd gives the current UTC time at the moment the value is set; any
                // other text must match DataFormat.
                EndTime = value == string.Empty? DateTime.UtcNow: EndTime = ParseDateTimeString(value);
            }
        }

        public ArchiveFragment ToArchiveFragment()
        {
            var result = new ArchiveFragment(StartTime, EndTime);
            return result;
        }

        private static DateTime ParseDateTimeString(string dateTimeString)
        {
            // ParseExact throws FormatException unless the text has exactly three fraction digits
            // and the literal trailing Z of DataFormat.
            var result = DateTime.ParseExact(dateTimeString, DataFormat, CultureInfo.InvariantCulture).ToUniversalTime();
            return result;

        }
    }
}
