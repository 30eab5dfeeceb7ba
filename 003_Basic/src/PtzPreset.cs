/// <summary>
/// Контейнер информации о пресет-патруле PTZ-устройства.
/// </summary>
public class PtzPreset
{
	#region Поля.

	private readonly int _id;

	private readonly string _name;

	#endregion Поля.

	#region Конструкторы.

	public PtzPreset(int id, string name)
	{
		_id = id;
		_name = name;
	}

	#endregion Конструкторы.

	#region Свойства.

	public int Id { get { return _id; } }

	public string Name { get { return _name; } }

	#endregion Свойства.

	#region Переопределенные методы базовых классов.

	/// <summary>
	/// Определяет равенство контейнеров.
	/// </summary>
	public override bool Equals(object obj)
	{
		var other = obj as PtzPreset;
		if (other == null)
			return false;

		// Equals and GetHashCode both use Id and Name, so equal presets hash alike in
		// dictionaries and sets.
		return (Id == other.Id && Name == other.Name);
	}

	/// <summary>
	/// Возвращает хеш-код контейнера.
	/// </summary>
	public override int GetHashCode()
	{
		return Id ^ (Name != null ? Name.GetHashCode() : 0);
	}

	#endregion Переопределенные методы базовых классов.
}
