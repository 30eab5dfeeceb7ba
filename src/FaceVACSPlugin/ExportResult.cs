/*
 * Carries one exported recognition event: its time and the recognized person's names, additional
 * info, groups and channel name. ExportCsvAndXls picks columns by matching these property names
 * exactly, so renaming a property removes it from exports or changes its header.
 */
using System;

namespace FaceVACSPlugin
{
    public class ExportResult
    {
        /// <summary>
        /// Exports convert this with ToLocalTime, which treats an Unspecified kind as UTC.
        /// </summary>
        public DateTime TimeUtc
        {
            get { return _timeUtc; }
            set { _timeUtc = value; }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        public string Patronymic
        {
            get { return _patronymic; }
            set { _patronymic = value; }
        }

        public string AdditionalInfo
        {
            get { return _additionalInfo; }
            set { _additionalInfo = value; }
        }

        public string Groups
        {
            get { return _groups; }
            set { _groups = value; }
        }

        public string Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        #region FileOutputInformation
        private DateTime _timeUtc;
        private string _lastName;
        private string _firstName;
        private string _patronymic;
        private string _groups;
        private string _channels;
        private string _additionalInfo; 
        #endregion
    }
}
