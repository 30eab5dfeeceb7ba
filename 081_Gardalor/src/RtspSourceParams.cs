/*
 * Turns the key/value parameters of an RTSP request into fixed source settings: login, channel,
 * sound, stream type and archive playback options. Parse starts from the defaults set by the
 * private constructor and runs the channel step, then the archive step, on the same instance. Any
 * failure in either step ends as RtspParsingParamsException. Keys missing from the dictionary
 * leave their defaults untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

class RtspSourceParams
{
    string _login;
    string _password;
    Guid _channelId;
    int? _channelNum;
    bool _isSoundOn;
    Gardalor.StreamTypes _streamType;
    bool _isArchiveMode;
    DateTime _startTime;
    double _speed;
    bool _isForward;

    const string ParseErrorFormat = "Failed to parse parameter: {0}";

    public string Login
    {
        get { return _login; }
        private set { _login = value; }
    }

    public string Password
    {
        get { return _password; }
        private set { _password = value; }
    }

    public Guid ChannelId
    {
        get { return _channelId; }
        private set { _channelId = value; }
    }

    public int? ChannelNum
    {
        get { return _channelNum; }
        private set { _channelNum = value; }
    }

    public bool IsSoundOn
    {
        get { return _isSoundOn; }
        private set { _isSoundOn = value; }
    }

    public Gardalor.StreamTypes StreamType
    {
        get { return _streamType; }
        private set { _streamType = value; }
    }

    public bool IsArchiveMode
    {
        get { return _isArchiveMode; }
        private set { _isArchiveMode = value; }
    }

    /// <summary>
    /// В формате UTC
    /// </summary>
    public DateTime StartTime
    {
        get { return _startTime; }
        private set { _startTime = value; }
    }

    public double Speed
    {
        get { return _speed; }
        private set { _speed = value; }
    }

    public bool IsForward
    {
        get { return _isForward; }
        private set { _isForward = value; }
    }

    /// <summary>
    /// Defaults for absent keys are an empty password, the main stream, speed 1 and forward
    /// playback; ChannelId stays Guid.Empty, ChannelNum stays null and StartTime stays
    /// default(DateTime).
    /// </summary>
    RtspSourceParams()
    {
        Password = string.Empty;
        StreamType = Gardalor.StreamTypes.Main;
        Speed = 1;
        IsForward = true;
    }

    /// <exception cref="RtspParsingParamsException"></exception>
    public static RtspSourceParams Parse(Dictionary<string, string> parametersDictionary)
    {
        var instance = new RtspSourceParams();

        try
        {
            ParseChannelParams(parametersDictionary, instance);
            ParseArchiveParams(parametersDictionary, instance);
        }
        catch (Exception ex)
        {
            // Every exception from either step is rethrown as a new RtspParsingParamsException
            // with a generic message, including the one thrown for a specific key, which survives
            // only as InnerException.
            throw new RtspParsingParamsException("Неизвестная ошибка при парсинге параметров.", ex);
        }

        return instance;
    }

    static void ParseChannelParams(Dictionary<string, string> parametersDictionary, RtspSourceParams instance)
    {
        string val;

        // Lookups use lowercase keys, so whether "Login" matches depends on the comparer the
        // caller built the dictionary with.
        if (parametersDictionary.TryGetValue("login", out val)) instance.Login = val;
        if (parametersDictionary.TryGetValue("password", out val)) instance.Password = val;
        if (parametersDictionary.TryGetValue("channelid", out val))
        {
            Guid id;
            // An all-zero GUID is rejected just like text that does not parse.
            if (!Guid.TryParse(val, out id) || id == Guid.Empty)
                throw new RtspParsingParamsException(string.Format(ParseErrorFormat, "channelid"));
            instance.ChannelId = id;
        }
        if (parametersDictionary.TryGetValue("channelnum", out val))
        {
            int channelNum;
            // Zero is accepted, while negative or non-integer text such as "-1" or "2a" throws.
            if (!int.TryParse(val, out channelNum) || channelNum < 0)
                throw new RtspParsingParamsException(string.Format(ParseErrorFormat, "channelnum"));
            instance.ChannelNum = channelNum;
        }
        // Only "on", in any case, turns sound on; any other value such as "off" or "1" sets it off
        // instead of leaving the default.
        if (parametersDictionary.TryGetValue("sound", out val)) instance.IsSoundOn = string.Compare(val, "on", StringComparison.InvariantCultureIgnoreCase) == 0;
        // Any value other than "alternative" selects the main stream.
        if (parametersDictionary.TryGetValue("streamtype", out val))
            instance.StreamType = string.Compare(val, "alternative", StringComparison.InvariantCultureIgnoreCase) == 0
                ? Gardalor.StreamTypes.Extra
                : Gardalor.StreamTypes.Main;
    }

    static void ParseArchiveParams(IDictionary<string, string> parametersDictionary, RtspSourceParams instance)
    {
        string val;

        // Only "archive", in any case, enables archive mode; any other value switches it off.
        if (parametersDictionary.TryGetValue("mode", out val))
            instance.IsArchiveMode = string.Compare(val, "archive", StringComparison.InvariantCultureIgnoreCase) == 0;

        if (parametersDictionary.TryGetValue("speed", out val))
        {
            try
            {
                // The en-US culture fixes the decimal separator as a dot, so "1.5" reads as 1.5
                // whatever the server's culture.
                instance.Speed = double.Parse(val, System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            }
            catch
            {
                throw new RtspParsingParamsException(string.Format(ParseErrorFormat, "speed"));
            }

            // Speed is clamped into [0.1, 20], so "50" becomes 20 and "0.05" or "-2" becomes 0.1.
            if (instance.Speed > 20)
                instance.Speed = 20;
            else if (instance.Speed < 0.1)
                instance.Speed = 0.1;
        }

        if (parametersDictionary.TryGetValue("starttime", out val))
        {
            DateTime startTime;
            // The text is read as UTC and kept as UTC, matching the StartTime contract. The form
            // with milliseconds is tried first, then the form without them, and H allows a
            // one-digit hour.
            if (!DateTime.TryParseExact(val, "dd.MM.yyyy H:mm:ss.fff", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out startTime))
            {
                if (!DateTime.TryParseExact(val, "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out startTime))
                    throw new RtspParsingParamsException(string.Format(ParseErrorFormat, "starttime"));
            }

            instance.StartTime = startTime;
        }

        if (parametersDictionary.TryGetValue("isforward", out val))
        {
            bool isForward;
            // bool.TryParse accepts only "true" or "false" in any case, so "1" or "yes" throws.
            if (!bool.TryParse(val, out isForward)) throw new RtspParsingParamsException(string.Format(ParseErrorFormat, "isforward"));
            instance.IsForward = isForward;
        }
    }

    /// <summary>
    /// Being nested, it is referred to as RtspSourceParams.RtspParsingParamsException; the
    /// protected constructor supports serialization.
    /// </summary>
    [Serializable]
    public class RtspParsingParamsException : Exception
    {
        public RtspParsingParamsException() { }
        public RtspParsingParamsException(string message) : base(message) { }
        public RtspParsingParamsException(string message, Exception inner) : base(message, inner) { }
        protected RtspParsingParamsException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
