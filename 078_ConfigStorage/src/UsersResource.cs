/*
 * Serves the user list and single users over REST, using UserRestMapper for conversion and for
 * adding or updating users in the config. The ID given at construction selects the route. When it
 * is empty, the collection route applies: POST and PUT take JSON lists, and GET returns short
 * descriptions. When it names one user, GET and DELETE act on that user. The overridden access
 * check exempts most verbs from the REST-API-disabled rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Action_;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.System;
using Newtonsoft.Json;

internal class UsersResource : RestResourceBase
{
    private readonly Guid _userId;
    private readonly UserRestMapper _userMapper;

    public UsersResource(Guid userId, UserRestMapper userMapper)
    {
        _userId = userId;
        _userMapper = userMapper;
    }

    public override void CheckAccessForProductType(DisabledFeaturesInfoProvider multiServerDisabledFeaturesInfoProvider, HttpRequestMethod httpMethod)
    {
        // && binds tighter than ||, so the exempt cases are GET on the collection plus every PUT,
        // POST and DELETE; only GET of a single user reaches the feature check.
        if (httpMethod == HttpRequestMethod.GET && _userId == Guid.Empty ||
            httpMethod == HttpRequestMethod.PUT || httpMethod == HttpRequestMethod.POST || httpMethod == HttpRequestMethod.DELETE)
        {
            //доступ к авторизации, к изменению и добавлению пользователей работает всегда 
            return;
        }

        CheckProductFeatureAvailable(multiServerDisabledFeaturesInfoProvider);
    }

    public override object Get(CommonConfig config)
    {
        if (_userId == Guid.Empty)
        {
            // The collection route returns descriptions from ToRestUserDescription, while a single
            // user gets the fuller ToRestUser form.
            return config.Users.Select(user => _userMapper.ToRestUserDescription(user)).ToList();
        }

        User user = config.GetUserById(_userId);
        if (user == null)
            throw new RestNotFoundException();

        return _userMapper.ToRestUser(user);
    }

    public override object Post(CommonConfig config, string requestBody)
    {
        if (_userId != Guid.Empty)
            throw new RestNotFoundException();

        var users = JsonConvert.DeserializeObject<List<RestUser>>(requestBody);
        if (!users.Any())
            throw new RestParsingException("no users to add");

        foreach (RestUser user in users)
        {
            // Users without an ID get a new one, which the response reports. Users are added one
            // at a time, so if AddUserToConfig throws, earlier users of the request stay added.
            if (user.Id == Guid.Empty)
            {
                user.Id = Guid.NewGuid();
            }
            _userMapper.AddUserToConfig(config, user);
        }

        return new RestObjectsCreated(users.Select(o => o.Id).ToList());
    }

    public override object Put(CommonConfig config, string requestBody)
    {
        if (_userId != Guid.Empty)
            throw new RestNotFoundException();

        var userDescriptions = JsonConvert.DeserializeObject<List<RestUser>>(requestBody);
        if (!userDescriptions.Any())
            throw new RestParsingException("no users to modify");

        foreach (RestUser user in userDescriptions)
        {
            // Unlike POST, an unknown ID is not replaced by a generated one; it is a parsing error
            // that names the ID.
            if (config.GetUserById(user.Id) == null)
            {
                throw new RestParsingException(String.Format("user {0:D} is not found in config", user.Id));
            }
            _userMapper.UpdateUserInConfig(config, user);
        }

        return string.Empty;
    }

    public override void Delete(CommonConfig config)
    {
        User user = config.GetUserById(_userId);
        if (user == null)
            throw new RestNotFoundException();

        config.RemoveUser(user);
    }

    public override void Delete(CommonConfig config, string requestBody)
    {
        var ids = JsonConvert.DeserializeObject<List<Guid>>(requestBody);
        if (!ids.Any())
            throw new RestParsingException("empty user id list");

        var users = new List<User>();
        // Every ID is resolved before any removal, so one unknown ID aborts the request with
        // nothing removed.
        foreach (Guid id in ids)
        {
            User user = config.GetUserById(id);
            if (user == null)
                throw new RestNotFoundException(String.Format("user {0:D} is not found in config", id));
            users.Add(user);
        }

        foreach (User user in users)
        {
            config.RemoveUser(user);
        }
    }
}
