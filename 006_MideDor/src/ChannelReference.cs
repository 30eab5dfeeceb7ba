/// <summary>
/// Holds a channel's number, id, label and optional extra number, fixed at construction, plus a
/// token that can be set later; Equals compares all five values.
/// </summary>
public class ChannelReference
{
    private readonly int? _extraNumber;
    private readonly int _channelNumber;
    private readonly string _channelId;
    private readonly string _channelLabel;
    private string _token;

    public ChannelReference(int channelNumber, string channelId, string channelLabel, int? extraNumber)
    {
        this._channelNumber = channelNumber;
        this._channelId = channelId;
        this._channelLabel = channelLabel;
        this._extraNumber = extraNumber;
    }

    public int? ExtraNumber
    {
        get
        {
            return this._extraNumber;
        }
    }

    public int ChannelNumber
    {
        get
        {
            return this._channelNumber;
        }
    }

    public string ChannelId
    {
        get
        {
            return this._channelId;
        }
    }

    public string ChannelLabel
    {
        get
        {
            return this._channelLabel;
        }
    }

    public string Token
    {
        get
        {
            return this._token;
        }
        set
        {
            this._token = value;
        }
    }

    /// <summary>
    /// Returns false for null or any other type. Strings compare by value, and ExtraNumber matches
    /// only when both are null or both hold the same number, so null and 0 are unequal. Token is
    /// part of the comparison, so setting it changes which instances compare equal.
    /// </summary>
    public override bool Equals(object b)
    {
        ChannelReference other = b as ChannelReference;
        return other != null && other.ChannelNumber == this.ChannelNumber && other.ChannelId == this.ChannelId && other.ExtraNumber == this.ExtraNumber && other.Token == this.Token && other.ChannelLabel == this.ChannelLabel;
    }
}
