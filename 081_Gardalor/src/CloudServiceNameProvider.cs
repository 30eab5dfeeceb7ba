/*
 * Reports a fixed version string: both branches of the archive flag check format the same two
 * literals into one identical value.
 */
using Gardalor;

internal class CloudServiceNameProvider : IService, IVersionProvider
{
    public string GetVersion()
    {
        if (!ArchiveFlags.IsEnabled())
        {
            return string.Format("Macroscop{0}", "Cloud");
        }

        return string.Format("{0}{1}", "Macroscop", "Cloud");
    }
}
