/*
 * Event payload carrying a batch of newly read plate records.
 */
using System.Collections.Generic;

internal class NewRecordsEventArgs : System.EventArgs
{
	public List<PlateRecord> Records { get; private set; }

	public NewRecordsEventArgs(List<PlateRecord> entities)
	{
		Records = entities;
	}
}
