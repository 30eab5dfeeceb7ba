/*
 * Builds a PlateRecord from the current row of a MySQL reader, reading the id, timestamp and plate
 * columns by name.
 */
using MySqlConnector;
namespace RayPlugin {

static class RecordMapper
{
    private const string IdColumn = "id";
    private const string TimestampColumn = "timestamp";
    private const string PlateColumn = "liplate_data";

    /// <summary>
    /// A NULL or missing column makes the typed getter throw. ReadEntry catches that and stops
    /// reading at that row.
    /// </summary>
    public static PlateRecord MapRecord(MySqlDataReader row)
    {
        var id = row.GetInt64(IdColumn);
        var timestamp = row.GetDateTime(TimestampColumn);
        var plateString = row.GetString(PlateColumn);

        return new PlateRecord
        {
            Id = id,
            Timestamp = timestamp,
            Plate = plateString
        };
    }
}
}
