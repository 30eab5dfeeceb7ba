/*
 * Plain serializable holder for the four connection values kept in the channel settings, each
 * starting as an empty string.
 */
using System;

namespace OrionPlugin
{
    [Serializable]
    [GardalorSerializable]
    public class OrionSettings
    {
        private string _server = "";
        private string _dataBase = "";
        private string _user = "";
        private string _password = "";

        public string Server
        {
            get => _server;
            set
            {
                // A value is applied only when the current one is non-null and different, so once
                // a property holds null every later assignment is ignored; all four properties
                // follow this rule.
                if (_server != null && _server != value)
                {
                    _server = value;
                }
            }
        }

        public string DataBase
        {
            get => _dataBase;
            set
            {
                if (_dataBase != null && _dataBase != value)
                {
                    _dataBase = value;
                }
            }
        }

        public string User
        {
            get => _user;
            set
            {
                if (_user != null && _user != value)
                {
                    _user = value;
                }
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (_password != null && _password != value)
                {
                    _password = value;
                }
            }
        }
    }
}
