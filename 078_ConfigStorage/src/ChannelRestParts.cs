using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;

/// <summary>Sets a channel's archive settings from a REST request's.</summary>
internal interface ISecChannelModifier
{
    void ModifySecChannel(SecChannel secChannel, RestArchiveSettings settings, bool isStreamSettingsSpecified);
}

/// <summary>Sets a channel's connection settings from a REST request's.</summary>
internal interface ISettingsApplier
{
    void ModifySecChannel(SecChannel secChannel, RestConnectionSettings settings);
}

/// <summary>The other halves of the REST channel mappers: the channel's settings as REST shows them (081's mappers).</summary>
internal static class ChannelRestPartsExtensions
{
    public static RestConnectionSettings ToRestConnectionSettings(this RestConnectionSettingsApplier applier, SecChannel channel)
    {
        return new ChannelSettingsMapper().ToRestConnectionSettings(channel);
    }

    public static RestArchiveSettings ToRestArchiveSettings(this ArchiveSettingsModifier modifier, SecChannel channel)
    {
        return new ArchiveSettingsConverter().ToRestArchiveSettings(channel);
    }
}

/// <summary>The channel's analysis settings over REST: 081's converter with its motion detector's mapper.</summary>
internal class AnalyzeSettingsMapper : AnalyzeSettingsConverter
{
    public AnalyzeSettingsMapper(BindingsState bindingsState) : base(new MotionDetectorSettingsMapper())
    {
    }
}

internal class BindingsState
{
}
