namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// The bridge program's way of asking the service locator for a service: the registered one, null where the
    /// program registers none (the video viewers are then set up without it, as with the arguments passed null).
    /// </summary>
    internal static class ServiceLocatorExtensions
    {
        public static T Locate<T>(this IServiceLocator serviceLocator) where T : class
        {
            return serviceLocator.TryResolve<T>();
        }
    }
}
