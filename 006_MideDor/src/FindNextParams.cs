/*
 * Tells findNextFile how many files to return in one page.
 */
using Newtonsoft.Json;

public class FindNextParams
{
    private long _count;

    [JsonProperty("count")]
    public long Count
    {
        get => _count;
        set => _count = value;
    }
}
