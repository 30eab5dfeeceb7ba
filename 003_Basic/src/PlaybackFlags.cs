/// <summary>
/// Four independent boolean flags; Reset sets all of them to false.
/// </summary>
public struct PlaybackFlags
{
    public bool FlagOne;
    public bool FlagTwo;
    public bool FlagThree;
    public bool FlagFour;

    public void Reset()
    {
        FlagOne = false;
        FlagTwo = false;
        FlagFour = false;
        FlagThree = false;
    }
}
