/*
 * Builds a PlateRecord from the reader's current row, reading each value by column name.
 */
using MySql.Data.MySqlClient;

internal static class RecordMapper
{
	private const string IdColumn = "id";
	private const string PhotoPathColumn = "photo_path";
	private const string TimeColumn = "time";
	private const string AdInfoColumn = "ad_info";
	private const string NumTextColumn = "num_txt";

	/// <summary>
	/// The reader must already be positioned on a row.
	/// </summary>
	public static PlateRecord MapRecord(MySqlDataReader reader)
	{
		var id = reader.GetInt64(IdColumn);
		var photoPath = reader.GetString(PhotoPathColumn);
		// Time is a 32-bit integer, which RecordPoller compares as Unix seconds.
		var time = reader.GetInt32(TimeColumn);
		var eventInfo = reader.GetString(AdInfoColumn);
		var recNumber = reader.GetString(NumTextColumn);

		return new PlateRecord
		{
			Id = id,
			PhotoPath = photoPath,
			AdInfo = eventInfo,
			NumText = recNumber,
			Time = time
		};
	}
}
