namespace Gardalor.Analysis
{
    /// <summary>What a settings editor is told of the configuration around its channel (ISettingsHost.GetChannelSettingsInfo).</summary>
    public class ChannelSettingsInfo
    {
        /// <summary>The configuration's root object, the groups and channels under it.</summary>
        public ISecObjectDescription HostSettings { get; set; }
    }
}
