/*
 * Models one row of the plate lists: it combines an optional channel, an optional
 * plate-recognition event and an optional car record. Each display property returns a default
 * value when the part it reads is missing, so a row can stand for a live event, an event matched
 * to a car, or a car alone built by Create. Assigning a car through CarMetaData also rebuilds the
 * Groups text and the per-group colour list, and ClearMetaInfo resets all three.
 * CarPlateTextFormatted spaces the plate text according to the event's format string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using AutoVPRSPlugin.Database;
using AutoVPRSPlugin;
using Gardalor.Archiving;
using PlateRecognition.Common;

namespace PlateRecognition.Client.FileWindow
{
    public class LvMetaInfoEventRecord
    {
        public RawChannelInfo RawChannel { get; private set; }

        public PlateRecognizedEvent PlateEvent { get; private set; }

        public bool IsAlarm { get; set; }

        /// <summary>
        /// Written directly only by the default constructor; other writes go through CarMetaData so
        /// Groups and BackgroundColor stay in step with it.
        /// </summary>
        private DbCar _carMetaData;

        /// <summary>
        /// Set only by the event constructor; records built from a car alone keep false.
        /// </summary>
        private readonly bool _isUnrecPlateEvent;
        public bool IsUnrecogPlateEvent { get { return _isUnrecPlateEvent; } }

        /// <summary>
        /// Every other constructor chains here; Groups and BackgroundColor stay null until a car is
        /// assigned.
        /// </summary>
        public LvMetaInfoEventRecord()
        {
            RawChannel    = null;
            PlateEvent    = null;
            _carMetaData  = null;
            IsAlarm       = false;
        }

        /// <summary>
        /// Goes through the CarMetaData setter, so the group text and colours are computed here.
        /// </summary>
        public LvMetaInfoEventRecord(DbCar car) : this()
        {
            CarMetaData = car;
        }

        public LvMetaInfoEventRecord(RawChannelInfo channel, PlateRecognizedEvent channelPlateEvent, bool isAlarm) : this()
        {
            RawChannel  = channel;
            PlateEvent  = channelPlateEvent;
            IsAlarm     = isAlarm;
            // channelPlateEvent must not be null, since its flag is read at once.
            _isUnrecPlateEvent = PlateEvent.IsUnrecognizedPlateEvent;
        }

        /// <summary>
        /// The event constructor runs first, then the car is assigned through the setter that fills
        /// the group fields.
        /// </summary>
        public LvMetaInfoEventRecord(RawChannelInfo channel, PlateRecognizedEvent pEvent, bool isAlarm, DbCar pData) : this(channel, pEvent, isAlarm)
        {
            CarMetaData  = pData;
        }

        /// <summary>
        /// Needed because assigning null through CarMetaData only stores the null and leaves the
        /// old Groups and colours in place; Clear empties the existing colour list instead of
        /// replacing it, and does nothing when it is null.
        /// </summary>
        public void ClearMetaInfo()
        {
            CarMetaData  = null;
            Groups       = "";
            BackgroundColor?.Clear();
        }

        /// <summary>
        /// car must not be null. Group names are joined by single spaces with one colour per group,
        /// e.g. groups "Staff" and "VIP" give "Staff VIP" and two colours; a car with no group ids
        /// gets "-".
        /// </summary>
        public static LvMetaInfoEventRecord Create(DbCar car)
        {
            var plateRecEventInfo = new LvMetaInfoEventRecord(car);
            string sGroups = string.Empty;
            if(car.GroupsIds.Count != 0)
            {
                List<DBGroup> lGroups = car.GetGroups();
                plateRecEventInfo.BackgroundColor = new List<Color>();
                foreach (var group in lGroups)
                {
                    if (!string.IsNullOrEmpty(sGroups))
                    {
                        sGroups += " ";
                    }
                    plateRecEventInfo.BackgroundColor.Add(group.GetColor());
                    sGroups += group.Name;
                }
            }
            else
            {
                sGroups = "-";
            }
            plateRecEventInfo.Groups = sGroups;
            return plateRecEventInfo;
        }


        /// <summary>
        /// Unlike ChannelName this has no null check, so it needs a channel; Direction calls it
        /// only after checking RawChannel.
        /// </summary>
        public Guid ChannelId
        {
            get 
            {
                return RawChannel.Id;
            }
        }
        public string ChannelName
        {
            get
            {
                if (RawChannel != null) return RawChannel.Name;
                return string.Empty;
            }
        }
        /// <summary>
        /// The event's recognized text wins over the car's stored plate when both exist.
        /// </summary>
        public string CarPlateText
        {
            get
            {
                if (PlateEvent   != null) { return PlateEvent.PlateText;      }
                if (_carMetaData != null) { return CarMetaData.SourcePlateString; }
                return string.Empty;
            }
        }
        
        public DateTime PlateTime
        {
            get
            {
                // Records without an event report the current local time, read anew on each call.
                if (PlateEvent == null) return DateTime.Now;

                return PlateEvent.EventTime;
            }
        }

        /// <summary>
        /// ToLocalTime shifts a Utc or Unspecified value as if it were UTC, and returns a Local
        /// value such as DateTime.Now unchanged.
        /// </summary>
        public DateTime LocalPlateTime
        {
            get
            {
                return PlateTime.ToLocalTime();
            }
        }

        public double Speed
        {
            get
            {
                if (PlateEvent == null) return 0;
                return PlateEvent.Speed;
            }
        }

        public double Reliability
        {
            get
            {
                if (PlateEvent == null) return 0;
                return PlateEvent.Reliability;
            }
        }

        /// <summary>
        /// -2 means no direction is shown: no channel, no event, no settings for the channel, or
        /// PluginUseDirection turned off. The settings are looked up on every read.
        /// </summary>
        public int Direction
        {
            get
            {
                if (RawChannel == null) return -2;
                var settings = PlateRecognitionCommon.CurrentSettings(ChannelId);
                var usingDirection = settings != null ? settings.PluginUseDirection : false;

                if (PlateEvent == null || usingDirection == false) return -2;
                return PlateEvent.Direction;
            }
        }

        /// <summary>
        /// Alias for CarMetaData; writes go through its setter and rebuild the group fields.
        /// </summary>
        public DbCar Car
        {
            get
            {
                return CarMetaData;
            }
            set 
            {
                CarMetaData = value;
            }
        }

        public string Model
        {
            get 
            {
                if (_carMetaData == null) return string.Empty;
                return CarMetaData.CarBrand;
            }
        }

        public string LastName
        {
            get
            {
                if (_carMetaData == null) return string.Empty;
                return CarMetaData.OwnerLastName;
            }
        }

        public string FirstName
        {
            get
            {
                if (_carMetaData == null) return string.Empty;
                return CarMetaData.OwnerFirstName;
            }
        }

        public string Patronymic
        {
            get
            {
                if (_carMetaData == null) return string.Empty;
                return CarMetaData.OwnerPatronymic;
            }
        }

        /// <summary>
        /// Parts are joined with single spaces, so an empty patronymic leaves a trailing space.
        /// </summary>
        public string Lfp
        {
            get
            {
                if (_carMetaData == null) return string.Empty;
                return $"{LastName} {FirstName} {Patronymic}";
            }
        }

        public string AdditionalInfo
        {
            get
            {
                // Uses "-" rather than an empty string when there is no car, as Groups does for a
                // car with no groups.
                if (_carMetaData == null) return "-";
                return CarMetaData.AdditionalInfo;
            }
        }

        public string PhoneNumber
        {
            get
            {
                if (_carMetaData == null) return string.Empty;
                return CarMetaData.Phone;
            }
        }

        public string CarColor
        {
            get
            {
                if (_carMetaData == null) return string.Empty;
                return CarMetaData.CarColor;
            }
        }

        /// <summary>
        /// Filled by the CarMetaData setter, Create and ClearMetaInfo; null until one of them runs.
        /// </summary>
        public string Groups
        {
            get;
            set;
        }

        /// <summary>
        /// Holds one colour per group in the order GetGroups returns them, or null when the car has
        /// no group ids.
        /// </summary>
        public List<Color> BackgroundColor
        {
            get;
            set;
        }

        public DbCar CarMetaData
        {
            get
            {
                return _carMetaData;
            }
            // Only a non-null car triggers the rebuild; assigning null keeps the previous Groups
            // and BackgroundColor.
            set
            {
                _carMetaData = value;
                if (_carMetaData != null)
                {
                    string sGroups = string.Empty;
                    if (_carMetaData.GroupsIds.Count != 0)
                    {
                        List<DBGroup> lGroups = _carMetaData.GetGroups();
                        // A new list is built on each assignment, so a list read earlier is not
                        // changed by a later car.
                        BackgroundColor = new List<Color>();
                        foreach (var group in lGroups)
                        {
                            if (!string.IsNullOrEmpty(sGroups))
                            {
                                sGroups += " ";
                            }
                            BackgroundColor.Add(group.GetColor());
                            sGroups += group.Name;
                        }
                    }
                    else
                    {
                        sGroups = "-";
                        BackgroundColor = null;
                    }
                    Groups = sGroups;
                }
            }
        }

        /// <summary>
        /// Walks PlateTextFormat and takes the next plate character for each 'z', 'X' or 'x'. A
        /// space follows the last 'z' or 'X' of a run, and '|' adds a space unless one was just added. Example: format
        /// "XzzzXX|zz" with text "a123bc77" gives "A 123 BC 77". The plate text must have at least
        /// as many characters as the format has letters.
        /// </summary>
        public string CarPlateTextFormatted
        {
            get
            {
                // Returns empty without an event even when a car supplies a plate.
                if (PlateEvent != null)
                {
                    string plateString = PlateEvent.PlateText;
                    string plateTextFormat = PlateEvent.PlateTextFormat;
                    string resultPlateString = string.Empty;
                    // i walks the format and j walks the plate text; only 'z', 'X' and 'x' advance
                    // j.
                    for (int i = 0, j = 0; i < plateTextFormat.Length; ++i)
                    {
                        // The last format character has no successor, so a final 'z' or 'X' adds
                        // no trailing space.
                        bool hasNext = i + 1 < plateTextFormat.Length;
                        // A format character matches at most one of the 'z', 'X' and 'x' branches
                        // below.
                        if (plateTextFormat[i] == 'z' && hasNext && plateTextFormat[i + 1] != 'z')
                        {
                            resultPlateString += char.ToUpper(plateString[j++]);
                            resultPlateString += " ";
                        }
                        else if (plateTextFormat[i] == 'z')
                        {
                            resultPlateString += char.ToUpper(plateString[j++]);
                        }
                        if (plateTextFormat[i] == 'X' && hasNext && plateTextFormat[i + 1] != 'X')
                        {
                            resultPlateString += char.ToUpper(plateString[j++]);
                            resultPlateString += " ";
                        }
                        else if (plateTextFormat[i] == 'X')
                        {
                            resultPlateString += char.ToUpper(plateString[j++]);
                        }
                        // 'x' never adds a space itself, but a 'z' or 'X' just before it does,
                        // e.g. format "Xx" with text "ab" gives "A B".
                        if (plateTextFormat[i] == 'x')
                        {
                            resultPlateString += char.ToUpper(plateString[j++]);
                        }
                        // '|' after another '|' does add a space, e.g. format "X||z" with "a1"
                        // gives "A" then a space from X, none from the first '|', one from the
                        // second, then "1".
                        if (plateTextFormat[i] == '|' && (i == 0 || (plateTextFormat[i - 1] != 'X' && plateTextFormat[i - 1] != 'z')))
                        {
                            resultPlateString += " ";
                        }
                    }
                    return resultPlateString;
                }
                return string.Empty;
            }
        }
    }
}
