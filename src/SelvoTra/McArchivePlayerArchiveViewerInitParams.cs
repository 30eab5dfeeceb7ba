/*
 * Supplies archive viewer init parameters for a player. When a channel id is set, it searches a
 * tree of security object descriptions for a matching channel and builds that channel's
 * definition, which backs SecChannel and ChannelName. SetSecChannel can set the definition
 * directly instead. The flags are fixed: archive enabled, screenshots and export off, sound
 * receiving on.
 */
using Gardalor;
using Gardalor.Config;

namespace SelvoTra
{
    class McArchivePlayerArchiveViewerInitParams : Gardalor.GUI.PluginArchiveViewerInitParam
    {
        private readonly ISecObjectDescription _rootSecObjectDescription;

        public McArchivePlayerArchiveViewerInitParams(ISecObjectDescription rootSecObjectDescription)
        {
            _rootSecObjectDescription = rootSecObjectDescription;
        }

        public override void SetChannelId(System.Guid channelId)
        {
            base.SetChannelId(channelId);
            RecursiveFindSecChannel(_rootSecObjectDescription, channelId);
        }

        /// <summary>
        /// Depth-first search where each node's own channels are checked before its children. A
        /// match ends only the current level, so matches in later sibling subtrees overwrite ChDef.
        /// If nothing matches, ChDef keeps its earlier value.
        /// </summary>
        private void RecursiveFindSecChannel(ISecObjectDescription rootSecObjectDescription, System.Guid channelId)
        {
            foreach (var item in rootSecObjectDescription.Channels)
            {
                if (item.Id == channelId)
                {
                    ChDef = item.ConstructSecChannel();
                    return;
                }
            }

            foreach (var item in rootSecObjectDescription.ChildObject)
            {
                RecursiveFindSecChannel(item, channelId);
            }
            
        }



        public void SetSecChannel(SecChannel chDef)
        {
            ChDef = chDef;
        }

        public override SecChannel SecChannel { get { return ChDef; } }

        public override bool IsArchiveDisabled { get { return false; } }

        public override bool IsScreenshotEnable { get { return false; } }

        public override bool IsSoundReceivingEnabled { get { return true; } }

        public override bool ArchiveExportAvailable { get { return false; } }

        /// <summary>
        /// Dereferences ChDef directly, so a definition must already be set through SetChannelId or
        /// SetSecChannel.
        /// </summary>
        public override string ChannelName { get { return ChDef.Name; } }
    }
}
