/*
 * Exposes the view profiles held in CommonConfig.SecMaps over REST and converts them through the
 * injected RestViewProfileConverter. An empty profile id addresses the whole collection: Get lists
 * every profile, and Post and Put take a JSON array and accept only this form. A non-empty id
 * addresses one map for Get and Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.System;
using Newtonsoft.Json;

namespace ConfigStorage.Rest.Configure
{
    internal class ViewProfileResource : RestResourceBase
    {
        private readonly Guid _viewProfileId;
        private readonly RestViewProfileConverter _viewProfileService;

        public ViewProfileResource(Guid viewProfileId, RestViewProfileConverter viewProfileService)
        {
            _viewProfileId = viewProfileId;
            _viewProfileService = viewProfileService;
        }

        public override object Get(CommonConfig config)
        {
            // An empty id means the collection: each map is converted by its id, so the list
            // follows SecMaps order.
            if (_viewProfileId == Guid.Empty)
            {
                return config.SecMaps.Select(map => _viewProfileService.ToRestViewProfile(config, map.Id)).ToList();
            }

            var viewProfile = config.SecMaps.FirstOrDefault(map => map.Id == _viewProfileId);
            if (viewProfile == null)
                throw new RestNotFoundException();
            return _viewProfileService.ToRestViewProfile(config, viewProfile.Id);
        }

        public override object Post(CommonConfig config, string requestBody)
        {
            // Creation works only through the collection address; a specific id answers not found.
            if (_viewProfileId != Guid.Empty)
                throw new RestNotFoundException();

            var restViewProfiles = JsonConvert.DeserializeObject<List<RestViewProfile>>(requestBody);
            // An empty array is rejected before anything in the config changes.
            if (!restViewProfiles.Any())
                throw new RestParsingException("no viewprofiles to add");

            foreach (var restViewProfile in restViewProfiles)
            {
                // A profile without an id gets a new one, and that id is the one returned in
                // RestObjectsCreated.
                if (restViewProfile.Id == Guid.Empty)
                    restViewProfile.Id = Guid.NewGuid();

                // Profiles are checked and applied one at a time, so when a later one fails this
                // check, ModifyConfig has already run for the earlier ones.
                if (config.SecMaps.Any(x => x.Id == restViewProfile.Id))
                    throw new RestParsingException($"value of {nameof(restViewProfile.Id)} is incorrect (dublicate in config)");

                _viewProfileService.ModifyConfig(config, restViewProfile);
            }

            return new RestObjectsCreated(restViewProfiles.Select(restViewProfile => restViewProfile.Id).ToList());
        }

        public override object Put(CommonConfig config, string requestBody)
        {
            // Updates also go only through the collection address.
            if (_viewProfileId != Guid.Empty)
                throw new RestNotFoundException();

            var restViewProfiles = JsonConvert.DeserializeObject<List<RestViewProfile>>(requestBody);
            if (!restViewProfiles.Any())
                throw new RestParsingException("no viewprofiles to modify");

            foreach (var restViewProfile in restViewProfiles)
            {
                // Put only edits existing profiles: every id must already be in SecMaps, and a
                // missing one stops the loop after earlier profiles were applied.
                if (config.SecMaps.All(x => x.Id != restViewProfile.Id))
                    throw new RestParsingException($"value of {nameof(restViewProfile.Id)} ({restViewProfile.Id}) is incorrect, bacause viewprofile is not found in config");

                _viewProfileService.ModifyConfig(config, restViewProfile);
            }
            return string.Empty;
        }

        public override void Delete(CommonConfig config)
        {
            // Only the map whose id matches exactly is removed; no match answers not found.
            var viewprofile = config.SecMaps.FirstOrDefault(map => map.Id == _viewProfileId);
            if (viewprofile == null)
                throw new RestNotFoundException();
            config.RemoveMap(viewprofile);
        }
    }
}
