/*
 * Parses motion-detection answers from a device. ParseMotionDetectionIds reads a JSON id list from
 * the text that starts at the first "{". ParseMotionWindows collects configuration lines for the
 * window regions of MotionDetect[0] and groups them by window index. It drops windows whose rows
 * are all zero and turns each remaining window into one rectangle on a 22-column by 18-row grid.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using StreamHelpers;
using Newtonsoft.Json;
using MideDor.DevCon.Melnonex.Cam.MotionDetection.DetectionResponseDto;

namespace CameraStreaming
{
	internal static class MotionDetectionParser
	{
		/// <summary>
		/// Captures the window index, the row index and the row's block bitmask. Only windows of
		/// MotionDetect[0] are matched.
		/// </summary>
		private static readonly Regex RegionLinePattern = new Regex(@"table.MotionDetect\[0\]\.MotionDetectWindow\[(?<AreaIndex>\d+)\]\.Region\[(?<LineIndex>\d+)\]=(?<Blocks>\d+)");

		public static int[] ParseMotionDetectionIds(string requestResultString)
		{
			// Any text before the first "{" is skipped. Text with no "{" gives an empty array.
			int num = requestResultString.IndexOf("{", StringComparison.Ordinal);
			if (num == -1)
			{
				return new int[0];
			}
			string value = requestResultString.Substring(num);
			try
			{
				// Only JsonReaderException is caught here; any other exception from
				// deserialization reaches the caller.
				DataInfo dataInfo = JsonConvert.DeserializeObject<DataInfo>(value);
				return (from id in dataInfo.Ids select id).ToArray();
			}
			catch (JsonReaderException)
			{
				Logger.dAelgGgQurS("Can't parse motion detection info:" + value);
				return new int[0];
			}
		}

		public static List<IAlarmArea> ParseMotionWindows(string requestResultString)
		{
			MatchCollection matchCollection = RegionLinePattern.Matches(requestResultString);
			if (matchCollection.Count == 0)
			{
				return new List<IAlarmArea>();
			}
			// Lines are grouped by window index. A window is kept only if at least one of its rows
			// has a nonzero mask, which is the precondition CreateDetectionArea depends on.
			return (from d in (from l in matchCollection.Cast<Match>().Select(new Func<Match, lqsicUGbCuxZxHp7fUid>(ParseRegionLine))
			group l by l.AreaIndex into orderedLines
			where orderedLines.Any(delegate(lqsicUGbCuxZxHp7fUid line)
			{
				return line.fG8GbXBodaq() > 0;
			})
			select orderedLines).Select(new Func<IGrouping<int, lqsicUGbCuxZxHp7fUid>, IAlarmArea>(CreateDetectionArea))
			select d).ToList<IAlarmArea>();
		}

		private static lqsicUGbCuxZxHp7fUid ParseRegionLine(Match m)
		{
			// \d+ guarantees that only digits reach int.Parse, but a value too large for int still
			// throws OverflowException.
			int areaIndex = int.Parse(m.Groups["AreaIndex"].Value);
			int lineIndex = int.Parse(m.Groups["LineIndex"].Value);
			int blocksSet = int.Parse(m.Groups["Blocks"].Value);
			return new lqsicUGbCuxZxHp7fUid(areaIndex, lineIndex, blocksSet);
		}

		private static IAlarmArea CreateDetectionArea(IGrouping<int, lqsicUGbCuxZxHp7fUid> linesGroup)
		{
			List<lqsicUGbCuxZxHp7fUid> lines = (from line in linesGroup
			orderby line.LineIndex
			select line).ToList<lqsicUGbCuxZxHp7fUid>();
			// Set bits from all rows are combined, so the rectangle's horizontal extent covers the
			// union of every row.
			List<int> list = (from line in lines
			from blockIndex in GetSetBlockIndices(line)
			select blockIndex).ToList<int>();
			// The group filter means at least one row has a nonzero mask, so First and Last find a
			// row here.
			int startLine = lines.First(delegate(lqsicUGbCuxZxHp7fUid line)
			{
				return line.fG8GbXBodaq() > 0;
			}).LineIndex;
			int endLine = lines.Last(delegate(lqsicUGbCuxZxHp7fUid line)
			{
				return line.fG8GbXBodaq() > 0;
			}).LineIndex;
			// Bit i stands for column 22 - i, counting from the right. For example, if bits 3 to 5
			// are set, then min = 3 and max = 5, which gives x1 = 19 and y = 16: a span of 3
			// columns. Rows run from startLine to endLine + 1.
			int x1 = 22 - list.Min();
			int y = 22 - list.Max() - 1;
			return new IAlarmArea(linesGroup.Key, (double)y, (double)startLine, (double)x1, (double)(endLine + 1), 22, 18, 50, false);
		}

		private static IEnumerable<int> GetSetBlockIndices(lqsicUGbCuxZxHp7fUid line)
		{
			List<int> list = new List<int>();
			// Only bits 0 to 21 are read, one per grid column; higher bits are ignored.
			for (int i = 0; i < 22; i++)
			{
				int num = 1 << i;
				if ((line.fG8GbXBodaq() & num) > 0)
				{
					list.Add(i);
				}
			}
			return list;
		}
	}
}
