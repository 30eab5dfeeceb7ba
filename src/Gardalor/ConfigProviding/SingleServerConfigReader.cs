namespace Gardalor.ConfigProviding
{
    /// <summary>
    /// The client's reader of its server's settings, as GardalorClientModule makes it (no argument): 081's
    /// SingleServerConfigModifier keeping what it last read (the client's use, as 051's bridge makes it).
    /// </summary>
    internal class SingleServerConfigReader : SingleServerConfigModifier
    {
        public SingleServerConfigReader()
            : base(true)
        {
        }
    }
}
