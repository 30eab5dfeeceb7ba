/*
 * Turns an RTSP query string into typed request settings. Parse gets key/value pairs from
 * QueryStringParser.MakeLowerParams and looks them up by lower-case key. Three helpers then fill
 * one object in turn: credentials, then video source, then archive playback. If no login is given,
 * the caller's AuthInfo supplies the credentials. Any failure comes out as
 * RtspParsingParamsException, and absent parameters keep the constructor defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Gardalor;

internal class RtspRequestParams {
    /// <summary>
    ///     Логин пользователя в клиенте. Если логин отсутствует,
    ///     используется логин пользователя Rtsp.
    /// </summary>
    public string Login { get; set; }

    /// <summary>
    ///     Хэш пароля в формате MD5 пользователя в клиенте.
    ///     Если логин отсутствует, используется хэш пароля пользователя Rtsp.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    ///     ID канала для запроса.
    /// </summary>
    public Guid ChannelId { get; private set; }

    /// <summary>
    ///     Номер канала для запроса.
    /// </summary>
    public int? ChannelNum { get; private set; }

    /// <summary>
    ///     True, если звук включен.
    /// </summary>
    public bool IsSoundOn { get; private set; }

    /// <summary>
    ///     Тип потока.
    /// </summary>
    public StreamTypes StreamType { get; private set; }

    /// <summary>
    ///     True, если должен воспроизводиться архив.
    /// </summary>
    public bool IsArchiveMode { get; private set; }

    /// <summary>
    ///     Время, с которого нужно начать воспроизведение, в UTC.
    /// </summary>
    public DateTime? StartTime { get; set; }

    /// <summary>
    ///     Скорость воспроизведения архива.
    /// </summary>
    public double Speed { get; private set; }

    /// <summary>
    ///     Направление воспроизведения в архиве.
    /// </summary>
    public bool IsForward { get; private set; }

    #region Private implementation
    /// <summary>
    /// Defaults for absent parameters; ChannelId stays Guid.Empty and ChannelNum stays null when
    /// they are not given.
    /// </summary>
    private RtspRequestParams() {
        Password = string.Empty;
        StreamType = StreamTypes.Main;
        Speed = 1.0;
        IsForward = true;
    }

    public static RtspRequestParams Parse(string query, Gardalor.AuthInfo authInfo) {
        var unprocessedParams = QueryStringParser.MakeLowerParams(query);
        var result = new RtspRequestParams();
        // Every exception, including a helper's own RtspParsingParamsException, is wrapped into a
        // new one with a generic message; the specific error survives as the inner exception.
        try {
            ParseAuthorizationParams(unprocessedParams, result);
            ParseVideoSourceIdentificationParams(unprocessedParams, result);
            ParseArchivePlaybackParams(unprocessedParams, result);
            // Applies only when the query gave no login. Any query password is then replaced by
            // the hash of the AuthInfo password, and with no AuthInfo the login stays empty.
            if (string.IsNullOrEmpty(result.Login) && authInfo != null) {
                result.Login = authInfo.UserName;
                result.Password = Gardalor.MD5Helper.MD5HashWithCheckEmpty(authInfo.Password);
            }
        } catch (Exception ex) {
            throw new RtspParsingParamsException("Неизвестная ошибка при парсинге параметров.", ex);
        }
        return result;
    }

    /// <summary>
    /// Copies values as given, with no format check.
    /// </summary>
    private static void ParseAuthorizationParams(Dictionary<string, string> unprocessedParams, RtspRequestParams result) {
        string value;
        if (unprocessedParams.TryGetValue("login", out value)) {
            result.Login = value;
        }

        if (unprocessedParams.TryGetValue("password", out value)) {
            result.Password = value;
        }
    }

    private static void ParseVideoSourceIdentificationParams(Dictionary<string, string> unprocessedParams, RtspRequestParams result) {
        const string errorMsgTemplate = "Failed to parse parameter: {0}";
        string value;

        if (unprocessedParams.TryGetValue("channelid", out value)) {
            Guid channelId;
            // The empty GUID is rejected as well as malformed text.
            if (!Guid.TryParse(value, out channelId) || channelId == Guid.Empty) {
                throw new RtspParsingParamsException(string.Format(errorMsgTemplate, "channelid"));
            }
            result.ChannelId = channelId;
        }

        if (unprocessedParams.TryGetValue("channelnum", out value)) {
            int channelNum;
            // Zero is accepted; only negative or non-numeric values fail.
            if (!int.TryParse(value, out channelNum) || channelNum < 0) {
                throw new RtspParsingParamsException(string.Format(errorMsgTemplate, "channelnum"));
            }
            result.ChannelNum = channelNum;
        }

        if (unprocessedParams.TryGetValue("sound", out value)) {
            // Any value other than "on", in any case, turns sound off rather than raising an
            // error.
            result.IsSoundOn = string.Compare(value, "on", StringComparison.InvariantCultureIgnoreCase) == 0;
        }
        // An unrecognised value leaves the current stream type (Main by default) without error;
        // the four checks are exclusive, so at most one applies.
        if (unprocessedParams.TryGetValue("streamtype", out value)) {
            if (string.Compare(value, "main", StringComparison.InvariantCultureIgnoreCase) == 0) {
                result.StreamType = StreamTypes.Main;
            }
            if (string.Compare(value, "alternative", StringComparison.InvariantCultureIgnoreCase) == 0) {
                result.StreamType = StreamTypes.Alternative;
            }
            if (string.Compare(value, "secondalternative", StringComparison.InvariantCultureIgnoreCase) == 0) {
                result.StreamType = StreamTypes.SecondAlternative;
            }
            if (string.Compare(value, "thirdalternative", StringComparison.InvariantCultureIgnoreCase) == 0) {
                result.StreamType = StreamTypes.ThirdAlternative;
            }
        }
    }

    private static void ParseArchivePlaybackParams(IDictionary<string, string> unprocessedParams, RtspRequestParams result) {
        string value;
        const string errorMsgTemplate = "Failed to parse parameter: {0}";
        const DateTimeStyles paramStyles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
        
        if (unprocessedParams.TryGetValue("mode", out value)) {
            // Any mode other than "archive" means live playback.
            result.IsArchiveMode = string.Compare(value, "archive", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        if (unprocessedParams.TryGetValue("speed", out value)) {
            try {
                // en-US parsing makes '.' the decimal point, so "0.5" gives half speed whatever
                // the server culture.
                result.Speed = double.Parse(value, CultureInfo.GetCultureInfo("en-US"));
            } catch (Exception) {
                throw new RtspParsingParamsException(string.Format(errorMsgTemplate, "speed"));
            }
            // Clamps the speed to the range 0.1 to 32: 64 becomes 32, and both 0.05 and -2 become
            // 0.1.
            if (result.Speed > 32) {
                result.Speed = 32;
            } else if (result.Speed < 0.1) {
                result.Speed = 0.1;
            }
        }

        if (unprocessedParams.TryGetValue("starttime", out value)) {
            DateTime startTime;
            // The format with milliseconds is tried first, then the one without. The hour may be
            // one or two digits, and the styles read the text as UTC and return a UTC-kind value.
            if (!DateTime.TryParseExact(value, "dd.MM.yyyy H:mm:ss.fff", CultureInfo.InvariantCulture, paramStyles, out startTime) && 
                !DateTime.TryParseExact(value, "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, paramStyles, out startTime)) {
                throw new RtspParsingParamsException(string.Format(errorMsgTemplate, "starttime"));
            }
            result.StartTime = startTime;
        }

        if (unprocessedParams.TryGetValue("isforward", out value)) {
            bool isForward;
            // Only "true" or "false" in any case are accepted.
            if (!bool.TryParse(value, out isForward)) {
                throw new RtspParsingParamsException(string.Format(errorMsgTemplate, "isforward"));
            }
            result.IsForward = isForward;
        }
    }

    [Serializable]
    [GardalorSerializable]
    public class RtspParsingParamsException : Exception {
        public RtspParsingParamsException() { }

        public RtspParsingParamsException(string message) : base(message) { }

        public RtspParsingParamsException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Serialization constructor, needed because the type is marked [Serializable].
        /// </summary>
        protected RtspParsingParamsException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    #endregion
}
