using System;

/// <summary>
/// Класс, предназначенный для преобразования целочисленного значения в формате времени NTP в дату и время
/// </summary>
public static class NtpTime
{
	/// <summary>
	/// Преобразует целочисленное значение uint в DateTime
	/// </summary>
	/// <param name="value">Целочисленное значение, которое необходимо перевести во время</param>
	/// <param name="dateTimeKind">Часовой пояс</param>
	/// <returns>Возвращает дату и время, которые являются эквивалентами указанного дня в формате uint</returns>
	public static DateTime FromNtpSeconds(uint value, DateTimeKind dateTimeKind = DateTimeKind.Utc)
	{
		// NTP seconds count from 1900-01-01, so 2208988800 maps to 1970-01-01.
		var origin = new DateTime(1900, 1, 1, 0, 0, 0, dateTimeKind);
		return origin.AddSeconds(value);
	}
}
