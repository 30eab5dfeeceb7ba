namespace Gardalor.Util
{
    /// <summary>Views an object as another of the types it implements (NvrCommandsRequestProcessor's authorizator as its authenticator).</summary>
    public static class ObjectCastExtensions
    {
        public static T As<T>(this object value) where T : class
        {
            return (T)value;
        }
    }
}
