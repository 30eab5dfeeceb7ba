/*
 * Maps a tree of sec objects, each holding child objects and channels, to and from its REST form.
 * ToRestSecObject walks the tree recursively and hands each channel to ChannelRestMapper for its
 * brief description. ModifyConfig creates the object or updates its name and parent, then moves
 * each listed channel and child object under it. Listed children are only added or moved, never
 * removed when absent, and each child entry in the request is used only for its Id, so nested
 * names and children are not applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.Channels;

class SecObjectRestMapper
{
    /// <summary>
    /// Produces the brief channel descriptions placed in ChildChannels.
    /// </summary>
    private readonly ChannelRestMapper _restSecChannelParser;

    public SecObjectRestMapper(ChannelRestMapper restSecChannelParser)
    {
        _restSecChannelParser = restSecChannelParser;
    }

    /// <summary>
    /// Throws RestNotFoundException for an unknown id; recursion goes as deep as the tree, looking
    /// up each child again by its Id.
    /// </summary>
    public RestSecObject ToRestSecObject(CommonConfig config, Guid secObjectId)
    {
        var restSecObject = new RestSecObject { Id = secObjectId };
        var secObject = config.ChannelsConfig.GetSecObject(secObjectId);
        if (secObject == null)
            throw new RestNotFoundException();

        // The root has no parent, so it reports Guid.Empty as ParentId and GetParentSecObject is
        // called only for non-root objects.
        restSecObject.ParentId = secObjectId == config.ChannelsConfig.RootSecObject.Id ? Guid.Empty : config.ChannelsConfig.GetParentSecObject(secObjectId).Id;
        restSecObject.Name = secObject.Name;
        var childSecObjects = secObject.childObjects.Select(childSecObject => ToRestSecObject(config, childSecObject.Id)).ToList();
        restSecObject.ChildObjects = childSecObjects;
        var childSecChannels = secObject.channels.Select(childSecChannel => _restSecChannelParser.ToRestChannelBriefDescription(config, childSecChannel.Id)).ToList();
        restSecObject.ChildChannels = childSecChannels;
        return restSecObject;
    }

    public void ModifyConfig(CommonConfig config, RestSecObject restSecObject)
    {
        SecObject secObject = config.ChannelsConfig.GetSecObject(restSecObject.Id);
        if (secObject == null)
        {
            // For a new object, an empty ParentId places it directly under the root.
            SecObject newParentSecObject = restSecObject.ParentId != Guid.Empty ? config.ChannelsConfig.GetSecObject(restSecObject.ParentId) : config.ChannelsConfig.RootSecObject;
            if (newParentSecObject == null)
                throw new RestParsingException($"value of {nameof(restSecObject.ParentId)} is not found in config");
            secObject = CreateNewSecObject(config, newParentSecObject, restSecObject);
        }
        else
        {
            // For an existing object, an empty ParentId selects its current parent, so
            // ChangeExistedSecObject finds it already there and does not move it.
            var newParentSecObject = restSecObject.ParentId != Guid.Empty ? config.ChannelsConfig.GetSecObject(restSecObject.ParentId) : config.ChannelsConfig.GetParentSecObject(secObject.Id);
            if (newParentSecObject == null)
                throw new RestParsingException($"value of {nameof(restSecObject.ParentId)} is not found in config");
            ChangeExistedSecObject(config, secObject, newParentSecObject, restSecObject);
        }
        ChangeChildSecChannels(config, secObject, restSecObject);
        ChangeChildSecObjects(config, secObject, restSecObject);
    }

    /// <summary>
    /// Returns the instance GetSecObject finds after adding, which is the one the child channel and
    /// child object steps then modify.
    /// </summary>
    private SecObject CreateNewSecObject(CommonConfig config, SecObject newParentSecObject, RestSecObject restSecObject)
    {
        var secObject = new SecObject { Id = restSecObject.Id, Name = restSecObject.Name };
        config.ChannelsConfig.AddSecObject(newParentSecObject, secObject);
        secObject = config.ChannelsConfig.GetSecObject(secObject.Id);
        return secObject;
    }

    private void ChangeExistedSecObject(CommonConfig config, SecObject secObject, SecObject newParentSecObject, RestSecObject restSecObject)
    {
        // Runs before any change, so a request naming the root fails without renaming or moving
        // anything.
        if (secObject.Id == config.ChannelsConfig.RootSecObject.Id)
            throw new RestParsingException($"value of {nameof(restSecObject.Id)} is incorrect, because impossible to modify root object");

        // A null or empty name keeps the current name.
        if (!string.IsNullOrEmpty(restSecObject.Name))
        {
            secObject.Name = restSecObject.Name;
        }
        if (newParentSecObject.childObjects.All(o => o.Id != secObject.Id))
        {
            // Rejects moving an object under itself or a descendant: for A with child B, asking
            // for parent B gives IsInSubtree(A, B.Id) true and throws.
            if (IsInSubtree(secObject, newParentSecObject.Id))
                throw new RestParsingException($"value of {nameof(restSecObject.ParentId)} is incorrect, because object cannot be placed under itself or its descendants");
            // The object is detached from its old parent before being added, so it is never listed
            // under two parents.
            config.ChannelsConfig.GetParentSecObject(secObject.Id).childObjects.Remove(secObject);
            newParentSecObject.childObjects.Add(secObject);
        }
    }

    /// <summary>
    /// Depth-first search that is true when id is the given object or any object below it.
    /// </summary>
    private static bool IsInSubtree(SecObject root, Guid id)
    {
        return root.Id == id || root.childObjects.Any(o => IsInSubtree(o, id));
    }

    private void ChangeChildSecChannels(CommonConfig config, SecObject secObject, RestSecObject restSecObject)
    {
        restSecObject.ChildChannels?.ForEach(restChannelBriefDescription =>
            {
                // Channels already under this object are skipped, and ids not found in config are
                // ignored without error.
                if (secObject.channels.Any(channel => channel.Id == restChannelBriefDescription.Id))
                    return;
                var channel = config.ChannelsConfig.GetChannel(restChannelBriefDescription.Id);
                if (channel != null)
                {
                    // Removing the channel from its current place first keeps it under a single
                    // sec object.
                    config.ChannelsConfig.RemoveSecChannel(channel.Id);
                    config.ChannelsConfig.AddChannel(secObject, channel);
                }
            }
        );
    }

    private void ChangeChildSecObjects(CommonConfig config, SecObject secObject, RestSecObject restSecObject)
    {
        restSecObject.ChildObjects?.ForEach(restSecObj =>
            {
                // Entries already among the children, and ids not found in config, are skipped
                // silently.
                if (secObject.childObjects.Any(obj => obj.Id == restSecObj.Id))
                    return;

                var childObject = config.ChannelsConfig.GetSecObject(restSecObj.Id);
                if (childObject == null)
                    return;
                if (childObject.Id == config.ChannelsConfig.RootSecObject.Id)
                    throw new RestParsingException($"value of {nameof(restSecObject.ChildObjects)} is incorrect, because impossible to modify root object");
                // Rejects listing one of this object's ancestors as a child: if P is the parent of
                // this object, IsInSubtree(P, this object's Id) is true and this throws.
                if (IsInSubtree(childObject, secObject.Id))
                    throw new RestParsingException($"value of {nameof(restSecObject.ChildObjects)} is incorrect, because object cannot be placed under itself or its descendants");
                config.ChannelsConfig.GetParentSecObject(childObject.Id).childObjects.Remove(childObject);
                secObject.childObjects.Add(childObject);
            }
        );
    }
}
