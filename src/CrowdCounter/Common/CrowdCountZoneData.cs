/*
 * Holds one zone's rectangle, name and count values as a serializable value type.
 */
using System;
using System.Windows;

namespace CrowdCounter.Common
{
    [Serializable]
    [GardalorSerializable]
    public struct CrowdCountZoneData
    {
        public Rect ZoneRect;
        public int Cnt;
        public int MaxCnt;
        public int MedCnt;
        public string Name;
    }
}
