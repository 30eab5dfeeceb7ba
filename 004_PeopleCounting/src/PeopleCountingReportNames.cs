// The report's names for classes that stand under other names: the CSV writer of one channel's counts (089) and its rows.
global using ChannelCsvWriter = PeopleCountingCsvWriter;
global using ReportRow = CountSnapshot;
global using PrintableDocuments = PeopleCountingExportToPrinter;
global using PeopleCountingChartWrapper = KlassForDecorateMetricsSeriesControl;
global using PeopleCountingPluginReportViewModel = KlassForDecorateMetricsSeriesControl;
