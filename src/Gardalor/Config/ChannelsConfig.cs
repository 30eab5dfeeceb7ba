using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The channels of the system, in a tree of groups (SecObject) under one root group.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ChannelsConfig
	{
		private readonly SecObject _rootSecObject = new SecObject { Name = "root" };

		public SecObject RootSecObject => _rootSecObject;

		public ChannelsConfig()
		{
		}

		/// <summary>A tree under the given root group (033's archive player: one channel's config).</summary>
		public ChannelsConfig(SecObject rootSecObject)
		{
			_rootSecObject = rootSecObject;
		}

		/// <summary>
		/// Every group of the tree, the root first.
		/// </summary>
		public IEnumerable<SecObject> SecObjects => Flatten(_rootSecObject);

		/// <summary>
		/// Every channel of every group.
		/// </summary>
		public IEnumerable<SecChannel> SecChannels => SecObjects.SelectMany(secObject => secObject.channels);

		public int SecChannelsCount => SecChannels.Count();

		/// <summary>
		/// Null when no channel has the id.
		/// </summary>
		public SecChannel GetChannel(Guid channelId)
		{
			return SecChannels.FirstOrDefault(channel => channel.Id == channelId);
		}

		public bool HasSecChannel(Guid channelId)
		{
			return GetChannel(channelId) != null;
		}

		public bool HasSecObject(Guid secObjectId)
		{
			return GetSecObject(secObjectId) != null;
		}

		/// <summary>
		/// Null when no group has the id.
		/// </summary>
		public SecObject GetSecObject(Guid secObjectId)
		{
			return SecObjects.FirstOrDefault(secObject => secObject.Id == secObjectId);
		}

		/// <summary>
		/// The group that holds the group with the id; null for the root or an unknown id.
		/// </summary>
		public SecObject GetParentSecObject(Guid secObjectId)
		{
			return SecObjects.FirstOrDefault(secObject => secObject.childObjects.Any(child => child.Id == secObjectId));
		}

		public void AddSecObject(SecObject parent, SecObject secObject)
		{
			parent.childObjects.Add(secObject);
		}

		/// <summary>
		/// Puts the other configuration's groups (under its root) and the channels of its root into the parent.
		/// </summary>
		public void AddChannelsConfig(SecObject parent, ChannelsConfig channelsConfig)
		{
			parent.channels.AddRange(channelsConfig.RootSecObject.channels);
			parent.childObjects.AddRange(channelsConfig.RootSecObject.childObjects);
		}

		public ChannelsConfig GetDeepCopy()
		{
			return BinarySerializer.Deserialize<ChannelsConfig>(BinarySerializer.Serialize(this));
		}

		public void AddChannel(SecObject secObject, SecChannel channel)
		{
			secObject.channels.Add(channel);
		}

		public void RemoveSecChannel(Guid channelId)
		{
			foreach (var secObject in SecObjects)
				secObject.channels.RemoveAll(channel => channel.Id == channelId);
		}

		public void RemoveSecChannels(List<Guid> channelIds)
		{
			foreach (var channelId in channelIds)
				RemoveSecChannel(channelId);
		}

		/// <summary>
		/// Takes the group, with its channels and child groups, out of its parent; the root stays.
		/// </summary>
		public void RemoveSecObject(Guid secObjectId)
		{
			foreach (var secObject in SecObjects.ToList())
				secObject.childObjects.RemoveAll(child => child.Id == secObjectId);
		}

		public void RemoveSecObjects(List<Guid> secObjectIds)
		{
			foreach (var secObjectId in secObjectIds)
				RemoveSecObject(secObjectId);
		}

		private static IEnumerable<SecObject> Flatten(SecObject secObject)
		{
			yield return secObject;
			foreach (var child in secObject.childObjects)
				foreach (var descendant in Flatten(child))
					yield return descendant;
		}
	}
}
