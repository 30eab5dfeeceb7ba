/*
 * Groups camera ids into an inbound list and an outbound list under a zone id, with an optional
 * name. Both constructors copy the given sequences into new lists. The first creates a new random
 * ZoneId, and the second calls the first and then replaces that id with the given one. GetCameras
 * returns a new list with the inbound ids followed by the outbound ids.
 */
namespace FaceRecognition.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// Рабочая зона.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    public class WorkTimeZone
    {
        public WorkTimeZone(IEnumerable<Guid> inCameraIds, IEnumerable<Guid> outCameraIds)
        {
            InCameraIds = inCameraIds.ToList();
            OutCameraIds = outCameraIds.ToList();
            ZoneId = Guid.NewGuid();
        }

        public WorkTimeZone(IEnumerable<Guid> inCameraIds, IEnumerable<Guid> outCameraIds, Guid zoneId)
            : this(inCameraIds, outCameraIds)
        {
            ZoneId = zoneId;
        }

        /// <summary>
        /// Входящие камеры.
        /// </summary>
        public List<Guid> InCameraIds { get; set; }

        /// <summary>
        /// Выходящие камеры.
        /// </summary>
        public List<Guid> OutCameraIds { get; set; }

        public string Name { get; set; }

        public Guid ZoneId { get; }

        public List<Guid> GetCameras()
        {
            // Duplicates are kept, so a camera that is in both lists appears twice in the result.
            var localCameraIds = InCameraIds.ToList();
            localCameraIds.AddRange(OutCameraIds);
            return localCameraIds;
        }
    }
}
