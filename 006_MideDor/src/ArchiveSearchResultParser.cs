/*
 * Turns a camera's search-result text into archive fragments. ParseFragments first rejects blank
 * text, then throws CameraSearchInProcessException unless the text reports a completed search,
 * which is the signal its caller uses to poll again. Each video track entry yields one fragment
 * whose start and end come from ParseMatchDate as UTC times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using Gardalor.IpDevices.Storage.Archive;

/// <summary>
///     Класс по работе с ответами от камер для получения архивных фрагментов.
/// </summary>
internal class ArchiveSearchResultParser
{
    #region Static Constants

    /// <summary>
    /// Matches a token, a Video track type and the from and to timestamps; the two fractional
    /// digits before each Z are dropped, and entries with any other track type are skipped.
    /// </summary>
    private static readonly Regex _StartTimeEndTimeSeparateRegex = new Regex(
        @"TrackToken=(\w+)\s+\d+:TrackType=(Video)\s+\d+:DataFrom=(?<DateFrom>\d{8})T(?<TimeFrom>\d{6})\.\d{2}Z\s+\d+:DataTo=(?<DateTo>\d{8})T(?<TimeTo>\d{6})\.\d{2}Z");

    private static readonly Regex _SearchStateRegex = new Regex(@"SearchState=Completed");

    #endregion

    #region Public Methods and Operators

    /// <exception cref = "CameraSearchInProcessException">В случае, если поиск архива еще не завершился.</exception>
    public static List<ArchiveFragment> ParseFragments(string getFragmentsResponse)
    {
        if (string.IsNullOrWhiteSpace(getFragmentsResponse))
        {
            throw new ArgumentException(
                "Input string should contain some text", "getFragmentsResponse");
        }

        if (!_SearchStateRegex.IsMatch(getFragmentsResponse))
        {
            throw new CameraSearchInProcessException("В ответе отсутсвует информация о завершении поиска");
        }

        // A completed search with no matching entries gives an empty list.
        MatchCollection matches = _StartTimeEndTimeSeparateRegex.Matches(getFragmentsResponse);

        var list = new List<ArchiveFragment>();

        foreach (Match match in matches)
        {
            DateTime startDate = ParseMatchDate(match, "From");
            DateTime endDate = ParseMatchDate(match, "To");

            var fragment = new ArchiveFragment(startDate, endDate);
            list.Add(fragment);
        }

        return list;
    }

    #endregion

    #region Methods

    private static DateTime ParseMatchDate(Match match, string suffix)
    {
        string dateKey = "Date" + suffix;
        string timeKey = "Time" + suffix;
        // Joins the eight date digits and six time digits, for example group DateFrom with
        // TimeFrom, into one fourteen-digit string for ParseExact.
        string startTimeString = match.Groups[dateKey].Value + match.Groups[timeKey].Value;
        // AssumeUniversal reads the digits as UTC and ToUniversalTime returns a UTC-kind value, so
        // the clock time itself is unchanged.
        DateTime startDateTime = DateTime.ParseExact(
            startTimeString, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, 
            DateTimeStyles.AssumeUniversal).ToUniversalTime();
        return startDateTime;
    }

    #endregion
}

/// <summary>
/// Signals that the camera has not yet reported the search as completed; the search loop catches it
/// to request results again.
/// </summary>
internal class CameraSearchInProcessException : Exception
{
    #region Constructors and Destructors

    public CameraSearchInProcessException()
    {
    }

    public CameraSearchInProcessException(string message) : base(message)
    {
    }

    public CameraSearchInProcessException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected CameraSearchInProcessException(
        System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }

    #endregion
}
