using System;
using System.Collections.Generic;

namespace Gardalor.Config
{
	/// <summary>
	/// A group of channels in the channels' tree: its own channels and its child groups.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecObject : ISecObjectDescription
	{
		public readonly List<SecChannel> channels = new List<SecChannel>();

		public readonly List<SecObject> childObjects = new List<SecObject>();

		public SecObject()
		{
			Id = Guid.NewGuid();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// The channels of this group and of all its child groups.
		/// </summary>
		public int ChannelsCount
		{
			get
			{
				var count = channels.Count;
				foreach (var childObject in childObjects)
					count += childObject.ChannelsCount;
				return count;
			}
		}

		/// <summary>The object (this one or one below it) that holds the channel; null when none does.</summary>
		public SecObject FindSecObjectContainingChannelId(Guid channelId)
		{
			if (channels.Exists(channel => channel.Id == channelId))
				return this;
			foreach (var child in childObjects)
			{
				var found = child.FindSecObjectContainingChannelId(channelId);
				if (found != null)
					return found;
			}
			return null;
		}

		IEnumerable<IChannelDescription> ISecObjectDescription.Channels { get { return channels; } }

		IEnumerable<ISecObjectDescription> ISecObjectDescription.ChildObject { get { return childObjects; } }

		List<IChannelDescription> ISecObjectDescription.GetAllChildrenChannelDescriptions()
		{
			var all = new List<IChannelDescription>(channels);
			foreach (var child in childObjects)
				all.AddRange(((ISecObjectDescription)child).GetAllChildrenChannelDescriptions());
			return all;
		}
	}
}
