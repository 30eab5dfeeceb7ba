namespace Gardalor.GUI
{
    /// <summary>
    /// Adds the client GUI's resource dictionaries to the application (033's archive player calls it at start): the
    /// source holds no resource dictionary of the client GUI, so there is none to add (as GUISDK's SdkGui).
    /// </summary>
    public static class ResourceInitializer
    {
        public static void Initialize()
        {
        }
    }
}
