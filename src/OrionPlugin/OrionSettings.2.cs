/*
 * Serializable SQL Server connection settings (server, database, user, password) kept as the
 * processor's channel-specific settings and read by the worker to build its connection string.
 * Each field starts as an empty string. Each setter assigns only while the current value is not
 * null. So assigning null to Server and then "srv" leaves Server null.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Controls;
using Localization.Strings;

namespace OrionPlugin
{
    [GardalorSerializable]
    [Serializable]
    public class OrionSettings
    {
        private string _server = "";

        public string Server
        {
            get => _server;
            set
            {
                if (_server != null)
                {
                    if (_server != value)
                    {
                        _server = value;
                    }
                }
            }
        }

        private string _dataBase = "";

        public string DataBase
        {
            get => _dataBase;
            set
            {
                if (_dataBase != null)
                {
                    if (_dataBase != value)
                    {
                        _dataBase = value;
                    }
                }
            }
        }

        private string _user = "";

        public string User
        {
            get => _user;
            set
            {
                if (_user != null)
                {
                    if (_user != value)
                    {
                        _user = value;
                    }
                }
            }
        }

        private string _password = "";

        public string Password
        {
            get => _password;
            set
            {
                if (_password != null)
                {
                    if (_password != value)
                    {
                        _password = value;
                    }
                }
            }
        }
    }
}
