/// <summary>
/// Базовый класс сведений о кадре, передаваемых в заголовке пакета видеокамеры.
/// </summary>
public class BewardAudioInfoBase
{
}
