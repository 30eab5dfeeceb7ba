using System.Runtime.CompilerServices;
using Gardalor;
using MySqlConnector;

internal static class MySqlDataReaderExtensions
{
	#region Fields

	private const string IdFieldname = "id";
	private const string PhotoPathFieldname = "photo_path";
	private const string TimeFieldname = "time";
	private const string AdInfoFieldname = "ad_info";
	private const string NumberTxtFieldname = "num_txt";
	
	#endregion

	/// <summary>
	/// Распарсивает результат запроса к таблице фотографий и заполняет поля объекта <see cref="PictureRecord"/>
	/// </summary>
	/// <param name="reader">Стандартный ридер от таблицы фотографий</param>
	/// <returns>Запись о фотографии</returns>
	public static PictureRecord Parse(this MySqlDataReader reader)
	{
		var id = reader.GetInt64(IdFieldname);
		var photoPath = reader.GetString(PhotoPathFieldname);
		// Time is read as a 32-bit integer, so the column must fit in an Int32.
		var time = reader.GetInt32(TimeFieldname);
		var adInfo = reader.GetString(AdInfoFieldname);
		var number = reader.GetString(NumberTxtFieldname);

		var taskInfo = new PictureRecord
		{
			Id = id,
			PhotoPath = photoPath,
			AdInfo = adInfo,
			NumText = number,
			Time = time
		};

		return taskInfo;
	}
}
