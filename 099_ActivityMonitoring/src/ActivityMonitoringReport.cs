/*
 * Builds an Excel workbook of zone activity periods over a reporting window. ActivityReportData
 * holds the window and one ZoneActivity per zone, keyed by zone id. ExcelReportWriter lays out
 * each zone as a pair of start and end columns and ends with a totals row whose durations come
 * from GetActiveDuration. SaveToFile is the entry point and replaces any existing file at the
 * given path. A period whose EndTime is DateTime.MaxValue is still open, and both the sheet and
 * the duration sum handle it separately.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xaml;
using Gardalor.Analysis.ActivityMonitoring;
using Gardalor.Common;
using Gardalor.GUI.Reports;
using GUISDK.Reports;
using MacroscopSDKChannel = Macroscop.SDK.Channel;
using MacroscopSDKServer = Macroscop.SDK.Server;
using OfficeOpenXml;
using System.Drawing;
using OfficeOpenXml.Style;

internal class ExcelReportWriter
{
	/// <summary>
	/// Данные для построения отчета
	/// </summary>
	private readonly ActivityReportData reportData = null;

	/// <summary>
	/// Инициализация экземпляра
	/// </summary>
	/// <param name="insertData">Данные для отчета</param>
	public ExcelReportWriter(ActivityReportData insertData)
	{
		// A null data object is rejected at once with a localized message, so every later use of
		// reportData can assume it is set.
		if (insertData == null)
			throw new ReportBuildingException(Localization.LocalizationManager.Instance.Translate("GUI.Report.MessageNoData"));

		reportData = insertData;
	}

	/// <summary>
	/// Сформировать отчет
	/// </summary>
	/// <param name="filename">Полное имя файла</param>
	public void SaveToFile(string filename)
	{
		System.IO.FileInfo xlsFile = new System.IO.FileInfo(filename);
		// An ExcelPackage built on an existing file loads that workbook. The old file is therefore
		// deleted first, and a new FileInfo is taken so its cached state reflects the deletion.
		if (xlsFile.Exists)
		{
			xlsFile.Delete();
			xlsFile = new System.IO.FileInfo(filename);
		}
		WriteReport(xlsFile);
	}

	/// <summary>
	/// Сформировать отчет
	/// </summary>
	/// <param name="xlsFile">Файл отчета</param>
	private void WriteReport(System.IO.FileInfo xlsFile)
	{
		using (ExcelPackage package = new ExcelPackage(xlsFile))
		{
			// Параметры отчёта
			// дата/время начала периода анализа
			DateTime reportStartDate = reportData.FromDate;
			// дата/время окончания периода анализа
			DateTime reportEndDate = reportData.ToDate;

			// The single worksheet gets a localized title. Rows 1 to 3 hold the heading, the zone
			// names and the column captions, and period rows start at row 4.
			ExcelWorksheet worksheet = package.Workbook.Worksheets.Add(Localization.Strings.Plugins.ActivityMonitoring.XLSRepWSTitle);

			// Заполнение строки заголовка отчета
            worksheet.Cells[1, 1, 1, Math.Max(reportData.ZoneActivities.Count * 2, 2)].Merge = true;
            // The merge above spans two columns per zone and never fewer than two, e.g. 3 zones
            // span columns 1 to 6. Stored times are converted to local time only for display.
            DateTime localReportStartDate = reportStartDate.ToLocalTime();
            DateTime localReportEndDate = reportEndDate.ToLocalTime();
            worksheet.Cells[1, 1].Value = Localization.Strings.Plugins.ActivityMonitoring.XLSRepHead + " " + localReportStartDate + " - " + localReportEndDate;
            using (ExcelRange rng = worksheet.Cells[1, 1, 1, Math.Max(reportData.ZoneActivities.Count * 2, 2)])
            {
                rng.Style.Font.Bold = true;
                rng.Style.Font.Color.SetColor(Color.Blue);
            }

			// Zone k, counting from 1 in dictionary key order, owns columns 2k-1 and 2k, e.g. the
			// second zone writes to columns 3 and 4. maxRow records the lowest filled row across
			// all zones.
			int colCounter = 1;
			int maxRow = 3;
			foreach (Guid zoneId in reportData.ZoneActivities.Keys)
			{
				// Заполнение шапки колонок
                worksheet.Cells[2, colCounter * 2 - 1, 2, colCounter * 2].Merge = true;
                // The zone title sits in the merged pair of columns above its start and end
                // captions.
                worksheet.Cells[2, colCounter * 2 - 1].Value = reportData.ZoneActivities[zoneId].Title;
				worksheet.Cells[3, colCounter * 2 - 1].Value = Localization.Strings.Plugins.ActivityMonitoring.XLSRepActStart;
				worksheet.Cells[3, colCounter * 2].Value = Localization.Strings.Plugins.ActivityMonitoring.XLSRepActEnd;
				
                // maxRow keeps the lowest data row over all zones; if no zone has periods it stays
                // 3, so "Total" lands in row 4 just below the column captions.
                int rowCounter = 4;
				foreach (ActivityPeriod item in reportData.ZoneActivities[zoneId].Activities)
				{
                    // The number format is applied so the cell shows the date and time in this
                    // pattern rather than Excel's bare date number.
                    worksheet.Cells[rowCounter, colCounter * 2 - 1].Style.Numberformat.Format = "yyyy.mm.dd hh:mm:ss";
                    worksheet.Cells[rowCounter, colCounter * 2 - 1].Value = item.StartTime.ToLocalTime();
					// An EndTime of DateTime.MaxValue marks a period that is still open, and it is
					// written as a dash instead of a date.
					if (item.EndTime == DateTime.MaxValue)
					{
						worksheet.Cells[rowCounter, colCounter * 2].Value = "-";
					}
					else
					{
                        worksheet.Cells[rowCounter, colCounter * 2].Style.Numberformat.Format = "yyyy.mm.dd hh:mm:ss";
                        worksheet.Cells[rowCounter, colCounter * 2].Value = item.EndTime.ToLocalTime();
					}
					if (rowCounter > maxRow)
					    maxRow = rowCounter;
					rowCounter++;
				}
				colCounter++;
			}

			colCounter = 1;
			// Example: one zone with 2 periods (rows 4 and 5) and another with 5 periods (rows 4
			// to 8) leave maxRow at 8. "Total" then goes to row 9 and the per-zone durations to
			// row 10.
			worksheet.Cells[maxRow + 1, 1].Value = Localization.Strings.Plugins.ActivityMonitoring.XLSRepTotal;
            foreach (Guid zoneId in reportData.ZoneActivities.Keys)
            {
                worksheet.Cells[maxRow + 2, colCounter * 2 - 1].Value = Localization.Strings.Plugins.ActivityMonitoring.XLSRepActTime;
                // Each zone's total covers the whole report window, and open periods are counted
                // up to reportEndDate.
                TimeSpan totalActiveDuration = reportData.GetActiveDuration(zoneId, reportStartDate, reportEndDate);
                // The duration is written as text. For example, 1 day 2 h 3 min 4 s becomes
                // 01.02:03:04, and dd prints more digits when a total reaches 100 days.
                worksheet.Cells[maxRow + 2, colCounter * 2].Value = totalActiveDuration.ToString("dd\\.hh\\:mm\\:ss");
				colCounter++;
			}

			// Автонастройка ширины колонок
			foreach (ExcelWorksheet ws in package.Workbook.Worksheets)
			{
				// &A is the Excel header code for the sheet name. Columns are then fitted to their
				// content with no minimum width.
				ws.HeaderFooter.FirstHeader.CenteredText = "&A";
				ws.Cells.AutoFitColumns(0);
			}

			package.Workbook.Properties.Title = "Activity monitor report";
			package.Workbook.Properties.Author = "Macroscop";
			package.Workbook.Properties.Company = "Example Vendor";

			package.Save();
		}
	}
}

/// <summary>
/// Данные для отчета
/// </summary>
internal class ActivityReportData
{
	/// <summary>
	/// Дата/время начала периода
	/// </summary>
	public DateTime FromDate;

    /// <summary>
    /// Дата/время окончания периода
    /// </summary>
    public DateTime ToDate;

    /// <summary>
    /// Словарь с информацией об активности по зонам
    /// </summary>
    public Dictionary<Guid, ZoneActivity> ZoneActivities;

    /// <summary>
    /// Конструктор класса
    /// </summary>
    /// <param name="monitoringCameras">Зоны мониторинга</param>
    /// <param name="startTime">Начало периода</param>
    /// <param name="endTime">Окончание периода</param>
    public ActivityReportData(List<ActivityZoneDescription> monitoringCameras, DateTime startTime, DateTime endTime)
    {
        // Each zone description gets an empty ZoneActivity titled with the zone's name and keyed
        // by ZoneId. A repeated ZoneId makes Dictionary.Add throw ArgumentException, and an empty
        // list yields a report with no zone columns.
        FromDate = startTime;
        ToDate = endTime;
        ZoneActivities = new Dictionary<Guid, ZoneActivity>();

        foreach (ActivityZoneDescription camer in monitoringCameras)
        {
            ZoneActivity worksheet = new ZoneActivity();
            worksheet.Title = camer.Name;

            ZoneActivities.Add(camer.ZoneId, worksheet);
        }
    }

    /// <summary>
    /// Sums the lengths of one zone's periods, and an unknown zoneId returns TimeSpan.Zero. Closed
    /// periods add EndTime minus StartTime, and open ones add reportEndDate minus StartTime. For
    /// example, 10:00 to 10:30 plus an open period from 11:00 with reportEndDate 12:00 gives 1:30.
    /// </summary>
    public TimeSpan GetActiveDuration(Guid zoneId, DateTime? reportStartDate, DateTime? reportEndDate)
    {

        TimeSpan totalActiveDuration = new TimeSpan();
        foreach (Guid camId in ZoneActivities.Keys)
        {
            if (camId == zoneId)
            {
                foreach (ActivityPeriod activityInterval in ZoneActivities[camId].Activities)
                {
                    if(activityInterval.EndTime == DateTime.MaxValue)
                    {
                        totalActiveDuration += (TimeSpan)((DateTime)reportEndDate - activityInterval.StartTime);
                    }
                    else
                    totalActiveDuration += activityInterval.EndTime - activityInterval.StartTime;
                }
                // Zone ids are dictionary keys and therefore unique, so the scan stops at the
                // first match.
                break; 
            }
        }
        return totalActiveDuration;
    }
}

/// <summary>
/// Период активности в зоне
/// </summary>
internal class ActivityPeriod
{
    /// <summary>
    /// Время начала активности
    /// </summary>
    public DateTime StartTime;

    /// <summary>
    /// Время окончания активности
    /// </summary>
    public DateTime EndTime;

    /// <summary>
    /// Состояние аналитики
    /// </summary>
    public bool IsRunning;

    /// <summary>
    /// IsRunning starts false, and StartTime and EndTime keep default DateTime values until
    /// assigned.
    /// </summary>
    public ActivityPeriod()
    {
        IsRunning = false;
    }
}
