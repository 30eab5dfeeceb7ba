// The namespaces that the Falcon Eye plug-in (_MideDor_AssemblyPluginMideDor.cs) imports ("using") while no file declares
// them and nothing from them is used: declared here so that those directives resolve (as DriverNamespacesMO.cs does).
namespace Gardalor.AbstractSubStreams { }
namespace Gardalor.Config.DevConSpecific.Interfaces { }
namespace Gardalor.Realtime.Configuration { }
namespace MideDor.DevCon.DlProt { }
namespace MideDor.DevCon.GM_SCO_307A { }
namespace MideDor.DevCon.HuaWei.Models.HW_SnCxx.IO { }
namespace MideDor.DevCon.HuaWei.Models.HW_TxD81_D81.Alarm { }
namespace MideDor.DevCon.HuaWei.Models.HW_TxD81_D81.EtroIO { }
namespace MideDor.DevCon.HuaWei.Models.HW_TxD81_D81.IO { }
namespace MideDor.DevCon.KENO.Models.KN_BE_CE_DExxxxxx.Alarm { }
namespace MideDor.DevCon.Sartura.Models.SS_13409_x.EtroIO { }
namespace MideDor.DevCon.Sartura.Models.SS_13409_x.IO { }
