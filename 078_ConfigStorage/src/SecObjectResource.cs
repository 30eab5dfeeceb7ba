/*
 * Exposes security objects over REST, keyed by an ID fixed at construction. Get, Post and Put
 * convert between RestSecObject and the config through SecObjectRestMapper. Post and Put work only
 * on the collection route (empty ID) and take a JSON list, while Delete needs a specific ID. Get
 * with an empty ID falls back to the root security object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Config.Objects;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.Channels;
using Newtonsoft.Json;

internal class SecObjectResource : RestResourceBase
{
    private readonly Guid _secObjectId;
    private readonly SecObjectRestMapper _secObjectMapper;

    public SecObjectResource(Guid secObjectId, SecObjectRestMapper secObjectMapper)
    {
        _secObjectId = secObjectId;
        _secObjectMapper = secObjectMapper;
    }

    public override object Get(CommonConfig config)
    {
        Guid secObjectId = _secObjectId == Guid.Empty
            ? config.ChannelsConfig.RootSecObject.Id
            : _secObjectId;

        return _secObjectMapper.ToRestSecObject(config, secObjectId);
    }

    public override object Post(CommonConfig config, string requestBody)
    {
        // Adding is allowed only on the collection route, so a non-empty ID makes POST answer
        // not-found.
        if (_secObjectId != Guid.Empty)
            throw new RestNotFoundException();

        List<RestSecObject> secObjects = JsonConvert.DeserializeObject<List<RestSecObject>>(requestBody);
        if (secObjects == null || !secObjects.Any())
            throw new RestParsingException("no secobjects to add");

        foreach (RestSecObject secObject in secObjects)
        {
            // An empty ID lets the server choose, and the generated ID is the one
            // RestObjectsCreated returns.
            if (secObject.Id == Guid.Empty)
            {
                secObject.Id = Guid.NewGuid();
            }

            // Items are checked and applied one at a time, so when a later item's ID already
            // exists, earlier items of the same request have already been passed to ModifyConfig.
            if (config.ChannelsConfig.GetSecObject(secObject.Id) != null)
            {
                throw new RestParsingException(String.Format("value of {0} is dublicated in config ", "Id"));
            }

            _secObjectMapper.ModifyConfig(config, secObject);
        }

        return new RestObjectsCreated(secObjects.Select(o => o.Id).ToList());
    }

    public override object Put(CommonConfig config, string requestBody)
    {
        if (_secObjectId != Guid.Empty)
            throw new RestNotFoundException();

        List<RestSecObject> secObjects = JsonConvert.DeserializeObject<List<RestSecObject>>(requestBody);
        if (secObjects == null || !secObjects.Any())
            throw new RestParsingException("no secobjects to modify");

        // Put uses the same ModifyConfig as Post but requires every ID to exist already; the check
        // is per item, so items before a missing one are already applied.
        secObjects.ForEach(delegate(RestSecObject secObject)
        {
            if (config.ChannelsConfig.GetSecObject(secObject.Id) == null)
            {
                throw new RestParsingException(String.Format("value of {0} is not found in config ", "Id"));
            }

            _secObjectMapper.ModifyConfig(config, secObject);
        });
        return string.Empty;
    }

    public override void Delete(CommonConfig config)
    {
        if (config.ChannelsConfig.GetSecObject(_secObjectId) == null)
        {
            throw new RestNotFoundException();
        }

        config.ChannelsConfig.RemoveSecObject(_secObjectId);
    }
}
