// The namespaces 090's usings name that hold no class of the source (as the other folders' Namespaces.cs).
namespace Gardalor.Common.JS.ModelsDTO { }
namespace Gardalor.Common.Lib.Extensions { }
namespace Gardalor.Common.Network { }
namespace Gardalor.Common.Services { }
namespace Gardalor.Common.Therads { }
namespace Gardalor.Util.Functions { }
