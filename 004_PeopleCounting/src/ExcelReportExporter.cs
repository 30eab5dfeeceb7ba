/*
 * Writes a people-counting report to an Excel workbook, with one worksheet for each counting
 * direction. The public SaveReport checks the channel list and the path and deletes any existing
 * file. The private overload then fills the sheets in a fixed order: channel values, a total
 * column of SUBTOTAL formulas, header names and time format, the time column, and last the header
 * styling and column fitting. Each sheet has times in column A, then one column for each channel
 * that has a record and whose variant feeds that sheet, then a total column. Channel names,
 * records and variants are all looked up by the same index into the selected channel list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI.Tracker;
using Alrelin.ZalraRo.GUI.Report;
using OfficeOpenXml;
using OfficeOpenXml.Style;

internal class ExcelReportExporter : ChartReportExporterBase
{
    private readonly Gardalor.IPluginsConfigReader _pluginsConfigReader;
    private readonly PeopleCountingReportData _reportData;
    private readonly List<Guid> _selectedChannels;
    private readonly Dictionary<Guid, PeopleCountingVariant> _pcVariants;
    /// <summary>
    /// Variant combined over all channels. It decides which worksheets are created and which of
    /// them get the time column.
    /// </summary>
    private readonly PeopleCountingVariant _pcVariantsAll;

    public ExcelReportExporter(
        Gardalor.IPluginsConfigReader pluginsConfigReader,
        PcChartData series,
        PeopleCountingReportData reportData,
        List<Guid> allSelectedChannels,
        Dictionary<Guid, PeopleCountingVariant> pcVariants)
    {
        if (pluginsConfigReader == null)
            throw new ArgumentNullException("pluginsConfigReader");
        Series = series;
        _pluginsConfigReader = pluginsConfigReader;
        _reportData = reportData;
        _selectedChannels = allSelectedChannels;
        _pcVariants = pcVariants;
        _pcVariantsAll = PeopleCountingHelper.GetPcVariantForAllChannels(pcVariants);
    }
    public override void SaveReport(string path)
    {
        if (_selectedChannels == null || _selectedChannels.Count == 0)
        {
            RaiseMessage(Localization.Strings.GUI.Tracker.MainWindowPC.ShowMessageNoChannels);
        }
        else if (string.IsNullOrEmpty(path))
        {
            RaiseMessage(Localization.Strings.GUI.Tracker.MainWindowPC.ShowMessageUnsuccessfullExport);
        }
        else
        {
            var file = new FileInfo(path);
            // ExcelPackage opens an existing file as a workbook, so the old file is removed first
            // to start from an empty one. A new FileInfo is made so the state cached before the
            // delete is not reused.
            if (file.Exists)
            {
                try
                {
                    file.Delete();
                    file = new FileInfo(path);
                }
                catch (IOException)
                {
                    // A file that cannot be deleted ends the export with a message, and no
                    // workbook is written.
                    RaiseMessage(Localization.Strings.GUI.Tracker.MainWindowPC.ShowMessageUnsuccessfullExport);
                    return;
                }
            }
            SaveReport(file);
        }
    }
    private void SaveReport(FileInfo file)
    {
        using (ExcelPackage package = new ExcelPackage(file))
        {
            // Sheets are added in the order entering, exiting, inside. An Entering-only report
            // gets no exiting sheet, and an Exiting-only report gets no entering sheet.
            ExcelWorksheet enteringSheet = null;
            if (_pcVariantsAll != PeopleCountingVariant.Exiting)
                enteringSheet = package.Workbook.Worksheets.Add(Localization.Strings.GUI.Tracker.MainWindowPC.Entering);

            ExcelWorksheet exitingSheet = null;
            if (_pcVariantsAll != PeopleCountingVariant.Entering)
                exitingSheet = package.Workbook.Worksheets.Add(Localization.Strings.GUI.Tracker.MainWindowPC.Exiting);

            ExcelWorksheet insideSheet = null;
            if (_pcVariantsAll == PeopleCountingVariant.Inside)
                insideSheet = package.Workbook.Worksheets.Add(Localization.Strings.GUI.Tracker.MainWindowPC.Inside);

            // channelList[k] is the name of _selectedChannels[k]. The header loops below rely on
            // this alignment.
            List<String> channelList = new List<string>();
            for (int i = 0; i < _selectedChannels.Count; i++)
            {
                var ch = _pluginsConfigReader.FindChannel(_selectedChannels[i]);
                channelList.Add(ch.Name);
            }

            int enteringColumnCount;
            int exitingColumnCount;
            int insideColumnCount;
            int k;

            enteringColumnCount = 0;
            exitingColumnCount = 0;
            insideColumnCount = 0;
            // Records[k] belongs to _selectedChannels[k], and a channel whose record is null gets
            // no column. A channel writes to each sheet its variant feeds, and only the counters
            // of those sheets move on, so the columns stay packed. Example: channels A Entering, B
            // Inside and C Exiting put A in column 2 and B in column 3 of the entering sheet, B in
            // 2 and C in 3 of the exiting sheet, and B in 2 of the inside sheet.
            for (k = 0; k < _selectedChannels.Count; k++)
            {
                var data = _reportData.Records[k];
                if (data == null)
                    continue;

                PeopleCountingVariant variant = _pcVariants[_selectedChannels[k]];

                // Row 1 holds the headers, so time index i goes to row 2 + i. Column 1 is kept for
                // the time.
                for (int i = 0; i < Series.Times.Count; i++)
                {
                    if (variant != PeopleCountingVariant.Exiting) enteringSheet.Cells[2 + i, 2 + enteringColumnCount].Value = data.InSeries[i].Value;
                    if (variant != PeopleCountingVariant.Entering) exitingSheet.Cells[2 + i, 2 + exitingColumnCount].Value = data.OutSeries[i].Value;
                    if (variant == PeopleCountingVariant.Inside) insideSheet.Cells[2 + i, 2 + insideColumnCount].Value = data.InsideSeries[i].Value;
                }

                if (variant != PeopleCountingVariant.Exiting) ++enteringColumnCount;
                if (variant != PeopleCountingVariant.Entering) ++exitingColumnCount;
                if (variant == PeopleCountingVariant.Inside) ++insideColumnCount;
            }
            
            // Each total goes in the column after the last channel; SUBTOTAL function 9 sums the
            // row. Example: with two channels, row 2 gets SUBTOTAL(9,B2:C2) in column D.
            if (enteringColumnCount > 0)
            {
                for (int i = 0; i < Series.Times.Count; i++)
                {
                    string formula = string.Format("SUBTOTAL(9,{0})", new ExcelAddress(2 + i, 2, 2 + i, 1 + enteringColumnCount).Address);
                    enteringSheet.Cells[2 + i, 2 + enteringColumnCount].Formula = formula;
                }
            }

            if (exitingColumnCount > 0)
            {
                for (int i = 0; i < Series.Times.Count; i++)
                {
                    string formula = string.Format("SUBTOTAL(9,{0})", new ExcelAddress(2 + i, 2, 2 + i, 1 + exitingColumnCount).Address);
                    exitingSheet.Cells[2 + i, 2 + exitingColumnCount].Formula = formula;
                }
            }

            if (insideColumnCount > 0)
            {
                for (int i = 0; i < Series.Times.Count; i++)
                {
                    string formula = string.Format("SUBTOTAL(9,{0})", new ExcelAddress(2 + i, 2, 2 + i, 1 + insideColumnCount).Address);
                    insideSheet.Cells[2 + i, 2 + insideColumnCount].Formula = formula;
                }
            }

            if (enteringColumnCount > 0)
            {
                enteringSheet.Cells[1, 1].Value = Localization.Strings.GUI.Tracker.MainWindowPC.ExcelExportTime;

                // The counter is rebuilt here to place headers, skipping channels with a null
                // record as the data loop does.
                enteringColumnCount = 0;
                for (k = 0; k < _selectedChannels.Count; k++)
                {
                    if (_reportData.Records[k] != null && _pcVariants[_selectedChannels[k]] != PeopleCountingVariant.Exiting)
                    {
                        enteringSheet.Cells[1, 2 + enteringColumnCount].Value = channelList[k];
                        enteringColumnCount++;
                    }
                }

                // Gives the time cells under the header a day-month-year hour:minute date format.
                enteringSheet.Cells[2, 1, Series.Times.Count + 2, 1].Style.Numberformat.Format = "DD-MM-YYYY HH:mm";
                // The rebuilt counter ends at the same value as before, so this header lands above
                // the formula column.
                enteringSheet.Cells[1, 2 + enteringColumnCount].Value = Localization.Strings.GUI.Tracker.MainWindowPC.ExcelExportAllChannels;
            }

            if (exitingColumnCount > 0)
            {
                exitingSheet.Cells[1, 1].Value = Localization.Strings.GUI.Tracker.MainWindowPC.ExcelExportTime;

                exitingColumnCount = 0;
                for (k = 0; k < _selectedChannels.Count; k++)
                {
                    if (_reportData.Records[k] != null && _pcVariants[_selectedChannels[k]] != PeopleCountingVariant.Entering)
                    {
                        exitingSheet.Cells[1, 2 + exitingColumnCount].Value = channelList[k];
                        exitingColumnCount++;
                    }
                }

                exitingSheet.Cells[2, 1, Series.Times.Count + 2, 1].Style.Numberformat.Format = "DD-MM-YYYY HH:mm";
                exitingSheet.Cells[1, 2 + exitingColumnCount].Value = Localization.Strings.GUI.Tracker.MainWindowPC.ExcelExportAllChannels;
            }

            if (insideColumnCount > 0)
            {
                insideSheet.Cells[1, 1].Value = Localization.Strings.GUI.Tracker.MainWindowPC.ExcelExportTime;

                insideColumnCount = 0;
                for (k = 0; k < _selectedChannels.Count; k++)
                {
                    if (_reportData.Records[k] != null && _pcVariants[_selectedChannels[k]] == PeopleCountingVariant.Inside)
                    {
                        insideSheet.Cells[1, 2 + insideColumnCount].Value = channelList[k];
                        insideColumnCount++;
                    }
                }

                insideSheet.Cells[2, 1, Series.Times.Count + 2, 1].Style.Numberformat.Format = "DD-MM-YYYY HH:mm";
                insideSheet.Cells[1, 2 + insideColumnCount].Value = Localization.Strings.GUI.Tracker.MainWindowPC.ExcelExportAllChannels;
            }

            // Times are written under the same conditions that created the sheets, so they only go
            // to sheets that exist.
            for (int i = 0; i < Series.Times.Count; i++)
            {
                DateTime date = Series.Times[i];
                if (_pcVariantsAll != PeopleCountingVariant.Exiting)
                    enteringSheet.Cells[2 + i, 1].Value = date;
                if (_pcVariantsAll != PeopleCountingVariant.Entering)
                    exitingSheet.Cells[2 + i, 1].Value = date;
                if (_pcVariantsAll == PeopleCountingVariant.Inside)
                    insideSheet.Cells[2 + i, 1].Value = date;
            }

            foreach (var sheet in package.Workbook.Worksheets)
            {
                // The styled header range spans the time column, every selected channel and one
                // total column. That is at least as wide as the header of any sheet.
                using (var row = sheet.Cells[1, 1, 1, _selectedChannels.Count + 2])
                {
                    row.Style.Font.Bold = true;
                    row.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    row.Style.Fill.BackgroundColor.SetColor(Color.DarkBlue);
                    row.Style.Font.Color.SetColor(Color.White);
                }
            }

            foreach (var sheet in package.Workbook.Worksheets)
            {
                // &A is the header code for the sheet name. Columns are fitted only after all
                // values are in place, so the widths match the content.
                sheet.HeaderFooter.FirstHeader.CenteredText = "&A";
                sheet.Cells.AutoFitColumns();
            }

            package.Workbook.Properties.Title = "Customer counting report";
            package.Workbook.Properties.Author = "Brirarel";
            package.Workbook.Properties.Company = "Example Video Systems";
            package.Save();
        }
    }
}
