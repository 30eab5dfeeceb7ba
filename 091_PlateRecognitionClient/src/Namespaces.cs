// Namespaces 091's file window names in using directives but takes nothing from (ArchiveFrame, Catalog).
namespace CommonTools.AppServices.Logging { }
namespace Interfaces.FileWindow { }
// Named by 091's BaseParkingCountingReport in a using directive; it takes nothing from it.
namespace PlateRecognition.Report.Parking.Common { }
// Named by 091's AutoSearchResult in a using directive; it takes nothing from it.
namespace Gardalor.DataTypes { }
// Named by 091's WindowPluginSettings in using directives; it takes nothing from them.
namespace Common.VisualElements { }
namespace PlateRecognition.Client.Controls { }
