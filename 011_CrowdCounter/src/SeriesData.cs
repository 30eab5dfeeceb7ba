/*
 * One chart line: a zone's name and number plus its (time, count) points, which start empty.
 */
using System.Collections.Generic;

class SeriesData
{
	private List<KeyValuePair<System.DateTime, int>> _lineDataList;
	public string ZoneName;
	public int ZoneNumber;

	public List<KeyValuePair<System.DateTime, int>> Points
	{
		get { return _lineDataList; }
		set { _lineDataList = value; }
	}

	public SeriesData()
	{
		Points = new List<KeyValuePair<System.DateTime, int>>();
	}
}
