/*
 * One log message type in a filter tree, with its subtypes and a selection state that may be null.
 */
using System.Collections.Generic;

namespace MiteNo
{
	internal class LogMessageTypeViewModel
	{
		public CalraTec.LogMessageTypeSlimInfo Info { get; set; }

		public List<LogMessageSubTypeViewModel> LogMessageSubTypes { get; set; }

		public bool? IsSelected { get; set; }

		public LogMessageTypeViewModel()
		{
			LogMessageSubTypes = new List<LogMessageSubTypeViewModel>();
		}
	}
}
