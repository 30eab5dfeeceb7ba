/*
 * Serializable data types. UpdateClientsCacheEvent is a raw event with a fixed GUID that lists ids
 * to remove. ChannelSettings holds per-channel detection values and raises PropertyChanged on
 * every set. Settings pairs a ChannelSettings with a GeneralSettings that holds connection values.
 * None of the setters validates its input.
 */
using System;

using Microsoft.Win32;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Localization;

namespace FaceVACSPlugin
{
    /// <summary>
    /// Сообщение об обновлении кэша.
    /// </summary>
    [System.Runtime.InteropServices.Guid("AA13B51E-080F-4105-AE48-EAF3B29189F3")]
    [Serializable]
    public class UpdateClientsCacheEvent : RawEvent
    {
        /// <summary>
        /// Stores the list reference as given, which may be null.
        /// </summary>
        public List<Guid> ToRemoveList;

        public UpdateClientsCacheEvent(List<Guid> toRemoveList)
        {
            ToRemoveList = toRemoveList;
        }
    }


    [Serializable]
    public class ChannelSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Множитель расстояния между глазами, для определения размера области искомого лица.
        /// </summary>
        public const double FaceSizeToEyesFactor = 2.0;
        /// <summary>
        /// The name passed must match the property name for data bindings to refresh.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// The backing field is not serialized, so subscribers are not saved with the settings.
        /// After deserialization the event has no handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private double minFaceSize = 0.06;
        public double MinFaceSize
        {
            get
            {
                return minFaceSize;
            }
            // Raises the event even when the value is unchanged. Nothing checks that MinFaceSize
            // stays below MaxFaceSize.
            set
            {
                minFaceSize = value;
                NotifyPropertyChanged("MinFaceSize");
            }
        }

        private double maxFaceSize = 0.8;
        public double MaxFaceSize
        {
            get
            {
                return maxFaceSize;
            }
            set
            {
                maxFaceSize = value;
                NotifyPropertyChanged("MaxFaceSize");
            }
        }

        private double threshold = 0.9;
        public double Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                threshold = value;
                NotifyPropertyChanged("Threshold");
            }
        }

        private Int32 samplesPerIndex = 4;
        public Int32 SamplesPerIndex
        {
            get
            {
                return samplesPerIndex;
            }
            set
            {
                samplesPerIndex = value;
                NotifyPropertyChanged("SamplesPerIndex");
            }
        }
    }

    [Serializable]
    public class Settings
    {
        /// <summary>
        /// Both parts are created with the object, so they are null only if a caller assigns null.
        /// </summary>
        private ChannelSettings channelSettings = new ChannelSettings();
        public ChannelSettings ChannelSettings
        {
            get
            {
                return channelSettings;
            }
            set
            {
                channelSettings = value;
            }
        }
        
        private GeneralSettings generalSettings = new GeneralSettings();
        public GeneralSettings  GeneralSettings
        {
            get
            {
                return generalSettings;
            }
            set
            {
                generalSettings = value;
            }
        }
    }

    /// <summary>
    /// Plain properties with defaults and no change notification, unlike ChannelSettings.
    /// </summary>
    [Serializable]
    public class GeneralSettings
    {
        private bool isDedicated;
        public bool  IsDedicated
        {
            get
            {
                return isDedicated;
            }
            set
            {
                isDedicated = value;
            }
        }

        private string ipAddress  = "127.0.0.1";
        public string  IPAddress
        {
            get
            {
                return ipAddress;
            }
            set
            {
                ipAddress = value;
            }
        }

        private int port = 3050;
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        private string user       = "root";
        public string  User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
            }
        }

        private string password = String.Empty;
        public string  Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
    }
}
