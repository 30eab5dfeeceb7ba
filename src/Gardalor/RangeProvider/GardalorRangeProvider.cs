// The namespace 028's CsvReportExporter names in a using line; nothing of it is called there.
namespace Gardalor.RangeProvider
{
}
