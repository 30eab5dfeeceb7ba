/*
 * Tree node of type Group whose display name is the group name.
 */
using GUISDK;

#nullable enable

internal class GroupTreeViewModel : CheckableTreeViewModel
{
	public GroupTreeViewModel(string groupName)
		: base(TreeItemType.Group)
	{
		base.Name = groupName;
	}
}
