/*
 * The scene is indoor or outdoor. Indoor is the first member and therefore the default value.
 */
namespace AbandonedObjectDetection
{
    using System.ComponentModel;

    internal enum SceneType
    {
        [Description("Plugins.AbandonedObjectDetector.IndoorSceneType")]
        Indoor,

        [Description("Plugins.AbandonedObjectDetector.OutdoorSceneType")]
        Outdoor
    }
}
