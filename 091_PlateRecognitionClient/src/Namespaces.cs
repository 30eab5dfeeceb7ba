// Namespaces 091's file window names in using directives but takes nothing from (ArchiveFrame, Catalog).
namespace CommonTools.AppServices.Logging { }
namespace Interfaces.FileWindow { }
