/*
 * Holds the lowercase command names as string constants, some of them slash-separated paths such
 * as "showwhen/faceseen", and exposes the archive-fragment command set as a list.
 */
using System.Collections.Generic;

internal class ReceiverTypes
{
    public const string GetSystemInfo = "getsysteminfo";
    public const string GetFaces = "getfaces";
    public const string GetFacesByName = "getfacesbyname";
    public const string GetFace = "getface";
    public const string AddFace = "addface";
    public const string DeleteFace = "deleteface";
    public const string GetGroups = "getgroups";
    public const string GetQueues = "getqueues";
    public const string GetGroup = "getgroup";
    public const string UpdatePersonGroup = "updatepersongroup";
    public const string ShowWhenFaceSeen = "showwhen/faceseen";
    public const string NotifyWhenFaceCome = "notifywhen/facecome";
    public const string SendPushNotifications = "sendpushnotifications";
    public const string GetUser = "getuser";
    public const string GetArchiveFragments = "getarchivefragments";

    /// <summary>
    /// Builds a new list on each call, holding only the getarchivefragments command, so a caller
    /// that changes its copy doesn't affect other callers.
    /// </summary>
    public static List<string> GetArchiveFragmentCommands()
    {
        return new List<string> { GetArchiveFragments };
    }
}
