/*
 * Result shape listing removed user names, removed camera ids, and camera ids reported as not
 * found.
 */
using System;
using System.Collections.Generic;

namespace ConfigStorage.Rest.Configure.Objects
{
    [Serializable]
    [GardalorSerializable]
    public class RemovedUsersAndCamerasDto
    {
        public List<string> RemovedUserNames { get; set; }
        public List<Guid> RemovedCameras { get; set; }
        public List<Guid> NotFoundCameras { get; set; }
    }
}
