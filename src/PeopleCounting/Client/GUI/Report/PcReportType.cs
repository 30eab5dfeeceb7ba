/*
 * Three-valued enumeration of report types; All has value zero, so it is the default.
 */
namespace PeopleCounting.Client.GUI.Report;

public enum PcReportType
{
	All,
	InOut,
	Inside
}
