/*
 * Wraps an array of presets, returning their names in array order and looking up a preset's Id by
 * its position in that same order.
 */
using System.Linq;

/// <summary>
/// Специализированный контейнер информации о пресет-патрулях PTZ-устройства.
/// </summary>
public class PresetList
{
	#region Поля.

	private readonly PtzPreset[] _presets;

	#endregion Поля.

	#region Конструкторы.

	public PresetList(PtzPreset[] presets)
	{
		_presets = presets;
	}

	#endregion Конструкторы.

	#region Методы.

	public string[] GetNames()
	{
		return _presets.Select(p => p.Name).ToArray();
	}

	/// <summary>
	/// The index is a position in the array given to the constructor, the same order GetNames
	/// returns, not a preset Id.
	/// </summary>
	public int GetIdByIndex(int index)
	{
		return _presets[index].Id;
	}

	#endregion Методы.
}
