/*
 * Delegate types for reading and writing a TProperty value on a TInstance object.
 */
namespace InteractiveSearch.Common.CrossCameraTracking
{
    public delegate TProperty PropertyGetter<TInstance, TProperty>(TInstance obj);

    public delegate void PropertySetter<TInstance, TProperty>(TInstance obj, TProperty value);
}
