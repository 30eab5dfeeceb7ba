/*
 * Turns each motion object description into a person-type frame-part link carrying a new id, the
 * camera id, the given time, the object's rectangle and its serialized index, and appends it to
 * the caller's list. Null entries and objects without an index are skipped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;

static class FramePartLinkBuilder
{
    public static void AddFramePartLinks(Guid cameraId, DateTime time,
        List<FramePartLink> linksList, IReadOnlyList<IMotionObjectDescription> motionObjects)
    {
        for (int i = 0; i < motionObjects.Count; i++)
        {
            // A direct cast throws for an element of another type, while a null element stays null
            // and is skipped.
            ObjectDescription mo = (ObjectDescription)motionObjects[i];
            if (mo != null)
            {
                Rect rect = mo.ObjectRect;
                MotionObjectIndex moindex = mo.Index;

                if (moindex != null)
                {
                    FramePartLink link = new FramePartLink(Guid.NewGuid(), cameraId,
                        time, null, rect, moindex.Serialize(),
                        FramePartLinkType.Person);
                    if (link.index != null) linksList.Add(link);
                }
            }
        }
    }
}
