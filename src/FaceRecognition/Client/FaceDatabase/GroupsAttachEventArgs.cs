/*
 * Carries a face group and whether it was attached or detached, for the handlers that receive it.
 */
namespace FaceRecognition.Client.FaceDatabase
{
    internal class GroupsAttachEventArgs
    {
        public GroupsAttachEventArgs(FaceDatabaseGroupVm group, bool isAttached)
        {
            IsAttached = isAttached;
            Group = group;
        }

        public bool IsAttached { get; }

        public FaceDatabaseGroupVm Group { get; }
    }
}
