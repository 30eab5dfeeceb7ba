// The namespace a fire detector file imports; nothing of it stands in the source.
namespace MacroscopSDK
{
}
