/*
 * Pairs a list of car groups with a list of car records and exposes both lists directly.
 */
using System.Collections.Generic;
using PlateRecognition.Common;

internal class CarDataSet {

	private readonly List<CarGroup> _groups;

	private readonly List<CarRecord> _records;

	public List<CarGroup> Groups => _groups;

	public List<CarRecord> Records => _records;

	/// <summary>
	/// Stores the caller's list references as given, so later edits to either list show through the
	/// properties.
	/// </summary>
	public CarDataSet(List<CarGroup> groups, List<CarRecord> records) {
		_groups = groups;
		_records = records;
	}

}
