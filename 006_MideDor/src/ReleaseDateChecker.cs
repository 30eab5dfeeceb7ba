/*
 * Decides whether a firmware version text carries a release date on or after a fixed minimum date,
 * counting an equal date as passing.
 */
using System;
using System.Text.RegularExpressions;

public static class ReleaseDateChecker
{
    private static readonly DateTime
        _minimumReleaseDate = new DateTime( 2016, 12, 6 );

    public static bool
        IsAfterReleaseDate( string releaseDate )
    {
        DateTime parsedReleaseDate;

        bool
            success =
                TryExtractDate(
                               releaseDate,
                               out parsedReleaseDate );

        return success
               && parsedReleaseDate
               >= _minimumReleaseDate;
    }

    internal static bool TryExtractDate( string text,
                                         out DateTime date )
    {
        date = default( DateTime );

        // Takes the first yyyy-MM-dd sequence in the text. A null text makes Regex.Match throw
        // ArgumentNullException.
        Match match = Regex.Match( text, @"(\d{4}-\d{2}-\d{2})" );

        if ( !match.Success )
        {
            return false;
        }

        string dateText = match.ToString();

        // Digits in the right shape can still fail to parse here, for example month 13, and the
        // check then returns false.
        return DateTime.TryParse( dateText, out date );
    }
}
