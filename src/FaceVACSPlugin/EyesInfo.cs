/*
 * Serializable pair of eye positions, each given as X and Y plus a confidence value.
 */
using System;

namespace FaceVACSPlugin
{
    [Serializable]
    public class EyesInfo
    {
        public double FirstX;
        public double FirstY;
        public double FirstConfidence;
        public double SecondX;
        public double SecondY;
        public double SecondConfidence;
    }
}
