using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Extensions для <see cref="PanoramicMode"/>
/// </summary>
 public static class PanoramicModeExtensions
{
	/// <summary>
	/// Возвращает имя типа панорамной склейки
	/// </summary>
	/// <param name="panoramicMode">Тип склейки</param>
	/// <returns>Строковое представление типа склейки</returns>
	public static string GetName(this PanoramicMode panoramicMode)
	{
		
       
        // Reads NewName when it exists and falls back to Name, so it works with either property
        // name.
        return (string)PropertyAccessor.GetPropertyValue(panoramicMode, "NewName", "Name");
		//Костыль ввиду того, меняется название свойства в версии v21.3
	}
}
