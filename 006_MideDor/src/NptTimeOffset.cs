/*
 * Builds an open-ended RTSP npt range giving how far into the fragment the session starts.
 */
using System;

internal class NptTimeOffset :
    ArchiveSearchCallback
{
    private readonly DateTime _fragmentStartTime;
    private readonly DateTime _sessionStartTime;

    public NptTimeOffset( DateTime rtspSessionStartTime,
                          DateTime fragmentStartTime )
    {
        _fragmentStartTime = fragmentStartTime;
        _sessionStartTime = rtspSessionStartTime;
    }

    public string ToNptString()
    {
        // Whole seconds from the fragment start to the session start, rounded. A session at
        // 10:05:30 against a fragment at 10:00:00 gives 330, so the string is npt=330.000-.
        int timeOffset = Convert.ToInt32(
                                         ( _sessionStartTime
                                           -
                                           _fragmentStartTime ).
                                             TotalSeconds );

        return
            $"npt={timeOffset}.000-";
    }
}
