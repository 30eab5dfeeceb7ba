/*
 * Lists the users of one group. Get requires a non-empty group id that exists in config and no
 * user id, then describes every user whose Group.Id equals that id.
 */
using System;
using System.Linq;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

internal class GroupUsersResource : RestResourceBase
{
    private readonly Guid _groupId;
    private readonly Guid _userId;
    private readonly UserRestMapper _userRestMapper;

    public GroupUsersResource(Guid groupId, Guid userId, UserRestMapper userRestMapper)
    {
        _groupId = groupId;
        _userId = userId;
        _userRestMapper = userRestMapper;
    }

    public override object Get(CommonConfig config)
    {
        if (_groupId == Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        if (config.GetGroupById(_groupId) == null)
        {
            throw new RestNotFoundException();
        }

        // A single user under a group is not served here; any user id gives not-found, and this is
        // checked only after the group is found.
        if (_userId != Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        return config.Users.Where(user => user.Group.Id == _groupId).Select(user => _userRestMapper.ToRestUserDescription(user)).ToList();
    }
}
