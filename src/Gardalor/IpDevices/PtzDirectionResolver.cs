/*
 * Chooses one of four direction codes from where an end point lies relative to a start point,
 * leaving the code values to subclasses. An end X at or above the start X gives a Left code, and
 * an end Y at or above the start Y gives an Up code. Equal coordinates fall into these branches,
 * so identical points return UpLeftCode.
 */
using System.Drawing;
using Basic.Device.Ptz;

// ReSharper disable once CheckNamespace
namespace Gardalor.IpDevices
{
    internal abstract class PtzDirectionResolver
    {
        public abstract int UpLeftCode { get; }
        public abstract int UpRightCode { get; }

        public abstract int DownLeftCode { get; }

        public abstract int DownRightCode { get; }

        public int ResolveDirection(Point start, Point end)
        {
            if (start.X <= end.X && start.Y <= end.Y)
            {
                return UpLeftCode;
            }
            if (start.X <= end.X && start.Y > end.Y)
            {
                return DownLeftCode;
            }
            if (start.X > end.X && start.Y <= end.Y)
            {
                return UpRightCode;
            }
            if (start.X > end.X && start.Y > end.Y)
            {
                return DownRightCode;
            }
            throw new PtzControllerException("Failed to identify motion direction");
        }
    }
}
