// The namespace a fire detector file imports; nothing of it stands in the source.
namespace MacroscopSDK
{
}

// The namespace 100's abandoned object view models import; nothing of it stands in the source.
namespace AnalyseSDK.AnalyseAPI
{
}

// The namespace 103's client plug-in imports; nothing of it stands in the source.
namespace GUISDK.EditorsSpecialized
{
}
