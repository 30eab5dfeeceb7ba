/*
 * Immutable bundle of the raw query, unified log search parameters and filters that one face
 * report search runs with.
 */
using System.Diagnostics;
using Gardalor.Archiving;
using FaceRecognition.Common;

namespace FaceRecognition.Client.Report
{
    public class FaceReportSearchOptions
    {
        public readonly RawQueryOptions RawQueryOptions;
        public readonly UnifiedLogEventsSearchParams UnifiedLogEventsSearchParams;
        public readonly FilterParameters FilterParameters;

        public FaceReportSearchOptions(RawQueryOptions rawQueryOptions,
            UnifiedLogEventsSearchParams unifiedLogEventsSearchParams, FilterParameters filterParameters)
        {
            // The assertion checks for null arguments only in debug builds; release builds accept
            // nulls.
            Debug.Assert(rawQueryOptions != null && unifiedLogEventsSearchParams != null && filterParameters != null);

            RawQueryOptions = rawQueryOptions;
            UnifiedLogEventsSearchParams = unifiedLogEventsSearchParams;
            FilterParameters = filterParameters;
        }
    }
}
