using System.Collections.Generic;
using System.Linq;

namespace Gardalor
{
    /// <summary>
    /// An object of the configuration's tree as the client's plug-ins see it (the root: the whole configuration),
    /// with the channels beneath it.
    /// </summary>
    public interface ISecObjectDescription
    {
        /// <summary>All channels beneath the object, in configuration order.</summary>
        List<IChannelDescription> GetAllChildrenChannelDescriptions();

        /// <summary>The object's own channels and its child objects (the archive player's viewer searches them).</summary>
        IEnumerable<IChannelDescription> Channels { get; }

        IEnumerable<ISecObjectDescription> ChildObject { get; }
    }

    /// <summary>The configuration's root over its channels.</summary>
    public sealed class ConfigRootDescription : ISecObjectDescription
    {
        private readonly IEnumerable<Config.SecChannel> _channels;

        public ConfigRootDescription(IEnumerable<Config.SecChannel> channels)
        {
            _channels = channels;
        }

        public List<IChannelDescription> GetAllChildrenChannelDescriptions()
        {
            return _channels.Cast<IChannelDescription>().ToList();
        }

        public IEnumerable<IChannelDescription> Channels { get { return _channels; } }

        public IEnumerable<ISecObjectDescription> ChildObject { get { return Enumerable.Empty<ISecObjectDescription>(); } }
    }
}
