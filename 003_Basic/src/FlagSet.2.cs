/// <summary>
/// Holds four boolean flags; Reset clears all four, affecting only the struct copy it is called on.
/// </summary>
public struct FlagSet
{
    public bool FirstFlag;
    public bool SecondFlag;
    public bool ThirdFlag;
    public bool FourthFlag;
    public void Reset()
    {
        FirstFlag = false;
        SecondFlag = false;
        FourthFlag = false;
        ThirdFlag = false;
    }
}
