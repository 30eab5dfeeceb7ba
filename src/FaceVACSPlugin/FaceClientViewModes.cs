/*
 * Enum of four client view modes; ShowAll is zero, the default.
 */
namespace FaceVACSPlugin {
    internal enum FaceClientViewModes {
        ShowAll,
        ShowOnlyIntercept,
        ShowOnlyRecognized,
        ShowNone
    }
}
