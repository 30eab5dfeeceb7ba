// Namespaces 067's files name in using directives that hold no type of the build.
namespace Gardalor.GUI { }
namespace Gardalor.IoC { }
namespace Gardalor.Log.LogService { }
namespace GUISDK.Controls { }
namespace GUISDK.Helpers { }
namespace CommonTools.RegistryKey { }
namespace LogPackUtil.Logalizer.Common.Extensions { }
namespace LogPackUtil.Logalizer.Common.Logging { }
namespace LogPackUtil.Logalizer.ElevatedService { }
