// ReSharper disable once CheckNamespace
namespace Gardalor.IpDevices
{
    /// <summary>
    /// Fixed codes for ResolveDirection: 6 and 5 for the two up cases, 10 and 9 for the two down
    /// cases, returned as they are.
    /// </summary>
    internal class StandardPtzDirections : PtzDirectionResolver
    {
        public override int UpLeftCode
        {
            get { return 6; }
        }

        public override int UpRightCode
        {
            get { return 5; }
        }

        public override int DownLeftCode
        {
            get { return 10; }
        }

        public override int DownRightCode
        {
            get { return 9; }
        }
    }
}
