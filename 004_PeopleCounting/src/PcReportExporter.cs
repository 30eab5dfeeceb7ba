/*
 * Turns the people-counting series behind the three column charts into a report: a CSV file, an
 * XLSX workbook, a JPEG image or a printed page. The abstract base holds the series, the three
 * charts, the image size and the report type, and each subclass fills in only the fields it needs
 * in its constructor. The image and print exporters share RenderReportImage to paint the charts
 * into one bitmap. Callers build one exporter and call SaveReport, or PrintReport on the print
 * exporter, whose SaveReport throws. The CSV and Excel exporters report some I/O failures through
 * StatusMessage instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;
using Gardalor.GUI.Tracker;
using Alrelin.ZalraRo.GUI.Report;
using Localization.Strings.GUI.Tracker;

/// <summary>
/// Класс, который выводит данные с диаграмм в файл
/// </summary>
internal abstract class PcReportExporter
{
    /// <summary>
    /// Pixel size each chart is rendered at in RenderReportImage; only the image and print
    /// exporters set it.
    /// </summary>
    protected System.Windows.Size ImageSize;
    protected PeopleCountingSeries series;
    protected PcReportType reportType;

    /// <summary>
    /// The three charts are assigned only by the image and print exporters; in the CSV and Excel
    /// exporters they stay null, so RenderReportImage needs one of the former.
    /// </summary>
    protected System.Windows.Controls.DataVisualization.Charting.Chart enterChart;
    protected System.Windows.Controls.DataVisualization.Charting.Chart ChartOut;
    protected System.Windows.Controls.DataVisualization.Charting.Chart insideChart;

    /// <summary>
    /// Данные для отображения в всплывающем окне при нажатии на кнопку выгрузки данных
    /// </summary>
    public event Action<string> StatusMessage;

    /// <summary>
    /// Метод вызывает событие StatusMessage
    /// </summary>
    /// <param name="message"> Сообщение для вывода в предупреждение </param>
    protected void RaiseStatusMessage(string message)
    {
        // Copying the delegate to a local means the null check and the call use the same delegate
        // even if a handler unsubscribes in between; with no subscriber the message is dropped.
        Action<string> handler = StatusMessage;
        if (handler != null) handler(message);
    }

    /// <summary>
    /// Each subclass writes its own format to fileName; the print exporter does not support this
    /// call.
    /// </summary>
    public abstract void SaveReport(string fileName);

    /// <summary>
    /// Renders all three charts every time, then picks which bitmaps to keep according to
    /// reportType.
    /// </summary>
    protected System.Windows.Media.Imaging.WriteableBitmap RenderReportImage()
    {
        // The light-gray background is set only for the render so the image has a filled
        // background, and it is cleared again before returning.
        var gridBrush = new System.Windows.Media.SolidColorBrush(GUISDK.Themes.StyleDictionary.LightGrayBrush.Color);
        enterChart.Background = gridBrush;
        ChartOut.Background = gridBrush;
        insideChart.Background = gridBrush;

        var chartInImageSource = Gardalor.GUI.RenderUtils.ToImageSource(enterChart, ImageSize);
        var chartOutImageSource = Gardalor.GUI.RenderUtils.ToImageSource(ChartOut, ImageSize);
        var chartInsideImageSource = Gardalor.GUI.RenderUtils.ToImageSource(insideChart, ImageSize);

        var chartIn = Gardalor.GUI.RenderUtils.CreateBitmapImage(chartInImageSource);
        var chartOut = Gardalor.GUI.RenderUtils.CreateBitmapImage(chartOutImageSource);
        var chartInside = Gardalor.GUI.RenderUtils.CreateBitmapImage(chartInsideImageSource);

        System.Windows.Media.Imaging.WriteableBitmap result;
        // All merges the in, out and inside bitmaps; Inside copies only the inside bitmap into a
        // new WriteableBitmap; any other report type merges in and out only.
        if (reportType == PcReportType.All)
        {
            result = Gardalor.GUI.RenderUtils.MergeImages(chartIn, chartOut, chartInside);
        }
        else if (reportType == PcReportType.Inside)
        {
            result = new System.Windows.Media.Imaging.WriteableBitmap(chartInside);
        }
        else
        {
            result = Gardalor.GUI.RenderUtils.MergeImages(chartIn, chartOut);
        }

        // Backgrounds are set to null rather than to their earlier value, so any background the
        // charts had before is not restored.
        enterChart.Background = null;
        ChartOut.Background = null;
        insideChart.Background = null;
        return result;
    }
}

/// <summary>
/// Класс, который экспортирует данные с динамического графика в определенный файл
/// </summary>
class CsvPcReportExporter : PcReportExporter
{
    /// <summary>
    /// Built once in the constructor from the first channel and the combined counting variant, then
    /// reused by every SaveReport call.
    /// </summary>
    Gardalor.GUI.Tracker.PcDataWriter _PcDataWriter;

    public CsvPcReportExporter
    (
        PeopleCountingSeries series,
        System.Collections.Generic.List<Guid> channelsIds,
        System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant> pcVariants) 
    {
        this.series = series;

        // Both flags start true and are cleared by any listed channel with a different variant, so
        // channels Enter and Enter give Enter, while Enter and Out give None. Only listed channels
        // are checked, and each needs a key in pcVariants or the indexer throws.
        bool allPcVariantsAreIn = true;
        bool allPcVariantsAreOut = true;
        foreach (Guid channelId in channelsIds)
        {
            if (pcVariants[channelId] != PeopleCountingVariant.Enter)
                allPcVariantsAreIn = false;
            if (pcVariants[channelId] != PeopleCountingVariant.Out)
                allPcVariantsAreOut = false;
        }

        PeopleCountingVariant pcVariantsAll = PeopleCountingVariant.None;
        if (allPcVariantsAreIn)
            pcVariantsAll = PeopleCountingVariant.Enter;
        if (allPcVariantsAreOut)
            pcVariantsAll = PeopleCountingVariant.Out;
        // channelsIds must hold at least one channel, because index 0 is read here.
        this._PcDataWriter = new PcDataWriter(channelsIds[0], pcVariantsAll);
    }

    /// <summary>
    /// Экспорт данных с динамического графика в файл CSV
    /// </summary>
    /// <param name="fileName">путь сохранения файла</param>
    public override void SaveReport(string fileName)
    {
        var sb = new System.Text.StringBuilder();
        // The writer below appends, so the header is added only when the file is new and each
        // later call adds rows under it.
        if (!System.IO.File.Exists(fileName))
            _PcDataWriter.AppendHeader(sb);

        var pcDatas = new System.Collections.Generic.List<PcData>();
        // The row count comes from InSeries; Timestamps, OutSeries and InsideSeries need at least
        // as many items, or the indexers throw.
        for (int i = 0; i < series.InSeries.Count; ++i)
        {
            PcData pcData = new PcData
            {
                Time = series.Timestamps[i],
                In = series.InSeries[i].Value,
                Out = series.OutSeries[i].Value,
                Inside = series.InsideSeries[i].Value,
            };
            pcDatas.Add(pcData);
        }
        this._PcDataWriter.AppendData(sb, pcDatas);

        try
        {
            // Opened in append mode with UTF-8, so repeated exports to one path build a single
            // growing file.
            using (var writer = new System.IO.StreamWriter(fileName, true, System.Text.Encoding.UTF8))
            {
                writer.Write(sb.ToString());
                writer.Close();
            }
        }
        catch (System.IO.IOException err)
        {
            // Журналирование ошибки
            ErrorLogger.Log(err, "SaveReport");
            // Only IOException is caught here; other exceptions from opening or writing the file
            // reach the caller.
            RaiseStatusMessage(MainWindowPC.ShowMessageUnsuccessfullExport);
        }
    }
}

/// <summary>
/// Класс, который экспортирует данные с динамического графика в файл EPPlus
/// </summary>
class ExcelPcReportExporter : PcReportExporter
{
    /// <summary>
    /// Its ReportDataSegments is indexed by position in parallel with _AllSelectedChannels, and a
    /// null segment means that channel has no data.
    /// </summary>
    private readonly PcReportData _reportData;

    private readonly System.Collections.Generic.List<Guid> _AllSelectedChannels;

    // Хэш таблица вида {id канала, флаг использования метода}
    private readonly System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant> _PcVariants;

    // Флаг использования определенного метода подсчета вошедших/вышедших для всех каналов из таблицы
    private readonly PeopleCountingVariant _pcVariantsAll;

    public ExcelPcReportExporter(
         PeopleCountingSeries series,
         PcReportData reportData,
         System.Collections.Generic.List<Guid> allSelectedChannels,
         System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant> pcVariants)
    {
        this.series = series;
        _reportData = reportData;
        _AllSelectedChannels = allSelectedChannels;
        _PcVariants = pcVariants;

        // The combined variant is taken over every dictionary entry, so it is Enter or Out only
        // when all entries agree; otherwise it is None.
        _pcVariantsAll = PcVariantUtils.GetPcVariantForAllChannels(pcVariants);
    }

    /// <summary>
    /// Экспорт данных с диаграмм в файл типа XLSX
    /// </summary>
    public override void SaveReport(string fileName)
    {
        // Проверка на отсутствие камер
        if (_AllSelectedChannels == null || _AllSelectedChannels.Count == 0)
        {
            // Stops before the file is touched, so an empty selection leaves any existing file in
            // place.
            RaiseStatusMessage(MainWindowPC.ShowMessageNoChannels);
            return;
        }

        // Проверка пути к файлу
        if (string.IsNullOrEmpty(fileName))
        {
            RaiseStatusMessage(MainWindowPC.ShowMessageUnsuccessfullExport);
            return;
        }

        var file = new System.IO.FileInfo(fileName);
        // An existing file is deleted so EPPlus creates a fresh workbook instead of opening the
        // old one and adding sheets beside it.
        if (file.Exists)
        {
            try
            {
                file.Delete();
                // A new FileInfo is created so the package sees the file as absent instead of
                // relying on the state read before Delete.
                file = new System.IO.FileInfo(fileName);
            }
            catch (System.IO.IOException)
            {
                RaiseStatusMessage(MainWindowPC.ShowMessageUnsuccessfullExport);
                return;
            }
        }

        // Exceptions other than IOException from Delete, and any exception in SaveReportInFile,
        // reach the caller.
        SaveReportInFile(file);
    }

    /// <summary>
    /// Выгружает данные из динамического графика методом подсчета №2 в файл 
    /// </summary>
    /// <param name="file">Название и путь файла</param>
    private void SaveReportInFile(System.IO.FileInfo file)
    {
        using (var p = new OfficeOpenXml.ExcelPackage(file))
        {
            OfficeOpenXml.ExcelWorksheet sheet_enter = null;
            OfficeOpenXml.ExcelWorksheet sheet_exit = null;
            OfficeOpenXml.ExcelWorksheet sheet_inside = null;

            // Sheets follow the combined variant: Enter gives only the enter sheet, Out only the
            // exit sheet, None all three. Because the combined variant is Enter or Out only when
            // every channel has it, the per-channel writes below never reach a sheet that was not
            // created.
            if (_pcVariantsAll != PeopleCountingVariant.Out)
                sheet_enter = p.Workbook.Worksheets.Add(MainWindowPC.Enter);
            if (_pcVariantsAll != PeopleCountingVariant.Enter)
                sheet_exit = p.Workbook.Worksheets.Add(MainWindowPC.Exit);
            if (_pcVariantsAll == PeopleCountingVariant.None)
                sheet_inside = p.Workbook.Worksheets.Add(MainWindowPC.Inside);

            // Names are collected for every selected channel, null segments included, so
            // camerasNames[i] always matches _AllSelectedChannels[i].
            var camerasNames = new System.Collections.Generic.List<string>();
            for (var i = 0; i < _AllSelectedChannels.Count; i++)
            {
                SecChannel secChannel = AppHost.Config.ChannelsConfig.GetChannel(_AllSelectedChannels[i]);
                camerasNames.Add(secChannel.Name);
            }

            // Each counter is the number of channel columns filled on its sheet. Column 1 holds
            // time, row 1 the header, and data starts at row 2. With channels A None, B Enter and
            // C None, the enter sheet uses columns 2 to 4, while the exit and inside sheets use
            // columns 2 and 3 for A and C.
            int indentCountIn = 0;
            int indentCountOut = 0;
            int indentCountInside = 0;
            for (int i = 0; i < _AllSelectedChannels.Count; i++)
            {
                // A channel with no segment gets no column, so later channels shift one column
                // left.
                var reportDataSegment = _reportData.ReportDataSegments[i];
                if (reportDataSegment == null)
                    continue;

                PeopleCountingVariant variant = _PcVariants[_AllSelectedChannels[i]];
                // Rows are bounded by the shared timestamp count, and each segment's series must
                // have at least that many points.
                for (int j = 0; j < series.Timestamps.Count; j++)
                {
                    if (variant != PeopleCountingVariant.Out)
                        sheet_enter.Cells[2 + j, 2 + indentCountIn].Value = reportDataSegment.InSeries[j].Value;
                    if (variant != PeopleCountingVariant.Enter)
                        sheet_exit.Cells[2 + j, 2 + indentCountOut].Value = reportDataSegment.OutSeries[j].Value;
                    if (variant == PeopleCountingVariant.None)
                        sheet_inside.Cells[2 + j, 2 + indentCountInside].Value = reportDataSegment.InsideSeries[j].Value;
                }

                if (variant != PeopleCountingVariant.Out)
                    indentCountIn++;
                if (variant != PeopleCountingVariant.Enter)
                    indentCountOut++;
                if (variant == PeopleCountingVariant.None)
                    indentCountInside++;
            }

            // The total column sits just after the last channel column. With three enter columns,
            // row 2 gets SUBTOTAL(9,B2:D2) in column 5; function 9 sums the range.
            if (indentCountIn > 0)
            {
                for (int j = 0; j < series.Timestamps.Count; j++)
                {
                    var addressSum = string.Format("SUBTOTAL(9,{0})", new OfficeOpenXml.ExcelAddress(2 + j, 2, 2 + j, 1 + indentCountIn).Address);
                    sheet_enter.Cells[2 + j, 2 + indentCountIn].Formula = addressSum;
                }
            }
            if (indentCountOut > 0)
            {
                for (int j = 0; j < series.Timestamps.Count; j++)
                {
                    var addressSum = string.Format("SUBTOTAL(9,{0})", new OfficeOpenXml.ExcelAddress(2 + j, 2, 2 + j, 1 + indentCountOut).Address);
                    sheet_exit.Cells[2 + j, 2 + indentCountOut].Formula = addressSum;
                }
            }
            if (indentCountInside > 0)
            {
                for (int j = 0; j < series.Timestamps.Count; j++)
                {
                    var addressSum = string.Format("SUBTOTAL(9,{0})", new OfficeOpenXml.ExcelAddress(2 + j, 2, 2 + j, 1 + indentCountInside).Address);
                    sheet_inside.Cells[2 + j, 2 + indentCountInside].Formula = addressSum;
                }
            }

            // Рисуем шапку данных
            if (indentCountIn > 0)
            {
                // The header loop repeats the data loop's skip and variant tests, so each camera
                // name lands above its own data column.
                sheet_enter.Cells[1, 1].Value = MainWindowPC.ExcelExportTime;
                // The counter is reset and rebuilt so the header names line up with the data
                // columns; null segments are skipped here as well.
                indentCountIn = 0;
                for (int i = 0; i < _AllSelectedChannels.Count; i++)
                {
                    if (_reportData.ReportDataSegments[i] == null)
                        continue;
                    PeopleCountingVariant variant = _PcVariants[_AllSelectedChannels[i]];
                    if (variant != PeopleCountingVariant.Out)
                    {
                        sheet_enter.Cells[1, 2 + indentCountIn].Value = camerasNames[i];
                        indentCountIn++;
                    }
                }
                // Formats the time column so the DateTime values show as day-month-year with hours
                // and minutes.
                sheet_enter.Cells[2, 1, series.Timestamps.Count + 2, 1].Style.Numberformat.Format = "DD-MM-YYYY HH:mm";
                // After the rebuild the counter points at the SUBTOTAL column, so this label heads
                // the totals.
                sheet_enter.Cells[1, 2 + indentCountIn].Value = MainWindowPC.ExcelExportAllChannels;
            }
            if (indentCountOut > 0)
            {
                sheet_exit.Cells[1, 1].Value = MainWindowPC.ExcelExportTime;
                indentCountOut = 0;
                for (int i = 0; i < _AllSelectedChannels.Count; i++)
                {
                    if (_reportData.ReportDataSegments[i] == null)
                        continue;
                    PeopleCountingVariant variant = _PcVariants[_AllSelectedChannels[i]];
                    if (variant != PeopleCountingVariant.Enter)
                    {
                        sheet_exit.Cells[1, 2 + indentCountOut].Value = camerasNames[i];
                        indentCountOut++;
                    }
                }
                sheet_exit.Cells[2, 1, series.Timestamps.Count + 2, 1].Style.Numberformat.Format = "DD-MM-YYYY HH:mm";
                sheet_exit.Cells[1, 2 + indentCountOut].Value = MainWindowPC.ExcelExportAllChannels;
            }
            if (indentCountInside > 0)
            {
                sheet_inside.Cells[1, 1].Value = MainWindowPC.ExcelExportTime;
                indentCountInside = 0;
                for (int i = 0; i < _AllSelectedChannels.Count; i++)
                {
                    if (_reportData.ReportDataSegments[i] == null)
                        continue;
                    PeopleCountingVariant variant = _PcVariants[_AllSelectedChannels[i]];
                    if (variant == PeopleCountingVariant.None)
                    {
                        sheet_inside.Cells[1, 2 + indentCountInside].Value = camerasNames[i];
                        indentCountInside++;
                    }
                }
                sheet_inside.Cells[2, 1, series.Timestamps.Count + 2, 1].Style.Numberformat.Format = "DD-MM-YYYY HH:mm";
                sheet_inside.Cells[1, 2 + indentCountInside].Value = MainWindowPC.ExcelExportAllChannels;
            }

            // The time column is written on each sheet that exists, using the same conditions as
            // sheet creation.
            for (int j = 0; j < series.Timestamps.Count; j++)
            {
                var time = series.Timestamps[j];
                if (_pcVariantsAll != PeopleCountingVariant.Out)
                    sheet_enter.Cells[2 + j, 1].Value = time;
                if (_pcVariantsAll != PeopleCountingVariant.Enter)
                    sheet_exit.Cells[2 + j, 1].Value = time;
                if (_pcVariantsAll == PeopleCountingVariant.None)
                    sheet_inside.Cells[2 + j, 1].Value = time;
            }

            // The styled header spans the time column, one column per selected channel and the
            // total column; three channels give A1:E1, even if some channels were skipped.
            foreach (OfficeOpenXml.ExcelWorksheet worksheet in p.Workbook.Worksheets)
            {
                // Установка шрифта для ячеек
                using (var cells_1 = worksheet.Cells[1, 1, 1, _AllSelectedChannels.Count + 2])
                {
                    cells_1.Style.Font.Bold = true;
                    cells_1.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    cells_1.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.DarkBlue);
                    cells_1.Style.Font.Color.SetColor(System.Drawing.Color.White);
                }
            }

            // Установка колонтитулов
            foreach (OfficeOpenXml.ExcelWorksheet worksheet in p.Workbook.Worksheets)
            {
                // The header code &A prints the sheet name; AutoFitColumns(0) sizes each column to
                // its content with no minimum width.
                worksheet.HeaderFooter.FirstHeader.CenteredText = "&A";
                worksheet.Cells.AutoFitColumns(0);
            }

            // Установка свойств файла Excel
            p.Workbook.Properties.Title = "Customer counting report";
            p.Workbook.Properties.Author = "Vidaris";
            p.Workbook.Properties.Company = "Vidaris Labs";
            // Writes the workbook to the FileInfo path; the using block then disposes the package.
            p.Save();
        }
    }
}

/// <summary>
/// Класс, который сохраняет диаграмму как изображение
/// </summary>
class ImagePcReportExporter : PcReportExporter
{
    /// <summary>
    /// Copies the series, size, report type and the three charts into the base fields that
    /// RenderReportImage reads.
    /// </summary>
    public ImagePcReportExporter(PeopleCountingSeries series, System.Windows.Size imageSize, PcReportType typeOfResultReport,
                                     System.Windows.Controls.DataVisualization.Charting.Chart chartIn,
                                     System.Windows.Controls.DataVisualization.Charting.Chart chartOut, 
                                     System.Windows.Controls.DataVisualization.Charting.Chart chartInside)
    {
        this.series = series;
        ImageSize = imageSize;
        reportType = typeOfResultReport;
        enterChart = chartIn;
        ChartOut = chartOut;
        insideChart = chartInside;
    }

    public override void SaveReport(string fileName)
    {
        // The image is always saved in JPEG format, whatever extension fileName has.
        var result = RenderReportImage();

        // The converted bitmap is disposed as soon as it has been saved.
        using (var result_bitmap = Gardalor.GUI.GUIcommon.ToBitmap(result))
        {
            result_bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
        }
    }
}

/// <summary>
/// Класс, который выводит данные на печать 
/// </summary>
class PrintPcReportExporter : PcReportExporter
{
    /// <summary>
    /// Supplies the printable area used for layout and the printer the page is sent to.
    /// </summary>
    private readonly System.Windows.Controls.PrintDialog _printDialog;

    public PrintPcReportExporter(System.Windows.Controls.PrintDialog printDialog, System.Windows.Size imageSize, PcReportType typeOfResultReport,
                                         System.Windows.Controls.DataVisualization.Charting.Chart chartIn,
                                         System.Windows.Controls.DataVisualization.Charting.Chart chartOut,
                                         System.Windows.Controls.DataVisualization.Charting.Chart chartInside)
    {
        _printDialog = printDialog;
        ImageSize = imageSize;
        reportType = typeOfResultReport;
        enterChart = chartIn;
        ChartOut = chartOut;
        insideChart = chartInside;
    }

    /// <summary>
    /// Заглушка для реализации абстрактного метода экспорта данных в файл
    /// </summary>
    /// <param name="fileName">Путь к файлу</param>
    public override void SaveReport(string fileName)
    {
        // Printing has no target file, so this exporter is used only through PrintReport.
        throw new NotSupportedException("PeopleCountingExportToPrinter:SaveReport");
    }

    /// <summary>
    /// Подготовка изображение для печати
    /// </summary>
    public void PrintReport()
    {
        // Renders the same merged image as the image exporter, chosen by reportType.
        var result = RenderReportImage();

        var printImage = new System.Windows.Controls.StackPanel();
        // Uniform stretch keeps the image's aspect ratio while it fits the space left inside the
        // 20-unit margins.
        var imageGrid = new System.Windows.Controls.Image { Stretch = System.Windows.Media.Stretch.Uniform, Source = result, };

        printImage.Margin = new System.Windows.Thickness(20, 20, 20, 20);
        printImage.Children.Add(imageGrid);
        // Measure and Arrange lay the panel out against the printable area before printing; a
        // visual that is never arranged has no size to print.
        printImage.Measure(new System.Windows.Size(_printDialog.PrintableAreaWidth, _printDialog.PrintableAreaHeight));
        printImage.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), printImage.DesiredSize));
        // The second argument is the description the print job is given.
        _printDialog.PrintVisual(printImage, "Vidaris People counting report");
    }
}
