using System;

	  public class UnixTimeConverter
  {
	  /// <summary>
	  /// Конвертация из long в DateTime
	  /// </summary>
	  /// <param name="value"> Значение конвертируемого числа </param>
	  /// <param name="dateTimeKind"> Таймзона конвертируемого типа</param>
	  public static DateTime FromUnixSeconds(Int64 value, DateTimeKind dateTimeKind = DateTimeKind.Utc)
	  {
		  // The epoch is built with the given kind, so a Local result is the same wall-clock
		  // value, not a converted instant.
		  var origin = new DateTime(1970, 1, 1, 0, 0, 0, dateTimeKind);
		  return origin.AddSeconds(value);
	  }

	  /// <summary>
	  /// Конвертация из DateTime в long
	  /// </summary>
	  /// <param name="input">Дата и время в которые нужно конвертировать</param>
	  /// <returns> long ver</returns>
	  public static Int64 ToUnixSeconds( DateTime input )
	  {
		  // The epoch has Unspecified kind and subtraction ignores Kind, so the input is treated
		  // as UTC whatever its kind.
		  var from = new DateTime( 1970, 1, 1, 0, 0, 0, 0 );
		 // Floor rounds times before 1970 toward the past, so -0.5 s becomes -1.
		 return (Int64) Math.Floor( (input - from).TotalSeconds );
	  }

	  /// <summary>
	  /// Конвертация из DateTime в Uint
	  /// </summary>
	  /// <param name="input">Значение конвертируемого числа</param>
	  /// <returns>Uint</returns>
	  public static UInt32 ToUnixSecondsUInt32( DateTime input )
	  {
		  var from = new DateTime( 1970, 1, 1, 0, 0, 0, 0 );
		  // Dates before 1970 or after early 2106 do not fit and wrap in an unchecked cast.
		  return (UInt32) Math.Floor( ( input - from ).TotalSeconds );
	  }
	  /// <summary>
	  /// Конвертация из DateTime в ULong
	  /// </summary>
	  /// <param name="input">Дата и время в которые нужно конвертировать</param>
	  /// <returns>Ulong</returns>
	  public static UInt64 ToUnixMilliseconds( DateTime input )
	  {
		  DateTime from = new DateTime( 1970, 1, 1, 0, 0, 0, 0 );
		  // Dates before 1970 give negative values, which the unsigned cast does not preserve.
		  return (UInt64) Math.Floor( ( input - from ).TotalMilliseconds );
	  }
  }
