/*
 * Compares a local time position with the Created and Volume times of a file event's record
 * version. The comparison decides whether the position lies outside the record under a given
 * search type, and how far it is from the record's span. Nearest and NextRecord count as no-search
 * types, which are never reported out of range.
 */
using Gardalor.NewArchive;
using System;
internal class ArchiveInfoUtils
{
    public static bool IsNoSearchType(SearchTypes archiveSearchType)
    {
        return archiveSearchType == SearchTypes.Nearest || archiveSearchType == SearchTypes.NextRecord;
    }
    public static bool IsOutOfRange(FileAccessEvent fileEvent, DateTime localPosition, SearchTypes archiveSearchType)
    {
        if (IsNoSearchType(archiveSearchType))
        {
            return false;
        }
        ArchiveRecord archiveContentInfo = fileEvent.Record;
        // For PrevPxl and FirstPxl a position equal to Created is still in range; every other
        // search type treats equality as out of range.
        if (archiveSearchType == SearchTypes.PrevPxl || archiveSearchType == SearchTypes.FirstPxl)
        {
            if (localPosition > archiveContentInfo.GetVersion().Created.Time)
            {
                return true;
            }
        }
        else if (localPosition >= archiveContentInfo.GetVersion().Created.Time)
        {
            return true;
        }
        return false;
    }
    public static TimeSpan GetDistanceToBounds(FileAccessEvent fileEvent, DateTime localPosition, SearchTypes archiveSearchType)
    {
        try
        {
            ArchiveRecord archiveContentInfo = fileEvent.Record;
            // Inside the inclusive span [Created, Volume] the distance is zero; otherwise the
            // smaller absolute gap is returned, e.g. Created 10:00, Volume 11:00 and position
            // 11:15 give 15 minutes.
            if (localPosition >= archiveContentInfo.GetVersion().Created.Time && localPosition <= archiveContentInfo.GetVersion().Volume.Time)
            {
                return TimeSpan.Zero;
            }
            TimeSpan t = archiveContentInfo.GetVersion().Volume.Time.Subtract(localPosition).Duration();
            TimeSpan t2 = archiveContentInfo.GetVersion().Created.Time.Subtract(localPosition).Duration();
            return (t < t2) ? t : t2;
        }
        catch (ArgumentOutOfRangeException exc)
        {
            // If the subtraction throws, the error is logged and zero is returned, the same result
            // as a position inside the span.
            ArchiveLogs.ErrorLogger.LogInfoException(exc, "Ошибка в DateTime.Subtract().");
            return TimeSpan.Zero;
        }
    }
    public static bool MatchesNoSearchType(FileAccessEvent fileEvent, DateTime localPosition, SearchTypes archiveSearchType)
    {
        // The event and position are ignored; only the search type decides.
        return IsNoSearchType(archiveSearchType);
    }
}
