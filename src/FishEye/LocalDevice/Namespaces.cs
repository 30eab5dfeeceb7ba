// The namespace a settings file imports; nothing of it stands in the source.
namespace FishEye.LocalDevice
{
}
