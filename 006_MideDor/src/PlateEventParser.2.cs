/// <summary>
/// Turns one fixed-layout plate chunk into a PlateInfo2. The plate number is zero-terminated UTF-8
/// text from chunk position 16, and the capture time comes from bytes 80 to 86. Direction, country
/// and image are fixed placeholders, the image being empty.
/// </summary>
internal static class PlateEventParser {
    public static PlateInfo2 ParseEvent(Basic.Data.ByteDataChunk chunk, System.TimeZoneInfo timeZone) {
        int plateLength = 0;
        // Counts bytes up to the first zero after position 16; the text is then decoded from
        // Buffer at BeginOffset plus 16.
        for (; ((Basic.Data.DataChunk<byte>)chunk)[16 + plateLength] != 0; plateLength++) {
        }
        int plateOffset = ((Basic.Data.DataChunk<byte>)chunk).BeginOffset + 16;
        string plateNumber = System.Text.Encoding.UTF8.GetString(((Basic.Data.DataChunk<byte>)chunk).Buffer, plateOffset, plateLength);
        System.DateTime captureTime = ParseCaptureTime(chunk, timeZone);
        byte[] image = new byte[0];
        PlateInfo2 plate = new PlateInfo2(plateNumber, captureTime, "unknown", "NON", image);
        return plate;
    }
    private static System.DateTime ParseCaptureTime(Basic.Data.ByteDataChunk chunk, System.TimeZoneInfo timeZone) {
        System.DateTime captureTime;
        try {
            // The year is a big-endian 16-bit value at 80, followed by one byte each for month,
            // day, hour, minute and second. The result is read as local time in timeZone and
            // converted to UTC.
            short year = ((BigEndianReader)BigEndianReader.GetInstance()).ReadInt16(((Basic.Data.DataChunk<byte>)chunk).Buffer, ((Basic.Data.DataChunk<byte>)chunk).BeginOffset + 80);
            byte month = ((Basic.Data.DataChunk<byte>)chunk)[82];
            byte day = ((Basic.Data.DataChunk<byte>)chunk)[83];
            byte hour = ((Basic.Data.DataChunk<byte>)chunk)[84];
            byte minute = ((Basic.Data.DataChunk<byte>)chunk)[85];
            byte second = ((Basic.Data.DataChunk<byte>)chunk)[86];
            System.DateTime localTime = new System.DateTime(year, month, day, hour, minute, second);
            captureTime = System.TimeZoneInfo.ConvertTimeToUtc(localTime, timeZone);
        } catch {
            captureTime = System.DateTime.UtcNow;
        }
        return captureTime;
    }
}
