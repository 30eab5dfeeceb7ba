using System;

using Basic.Parsing.ContentLevel;

/// <summary>Контроллер ОС AviSource для управления воспройзведением архивного видео.</summary>
public interface IAviSourceController : IDisposable
{
	/// <summary>Читает следующий видеокадр из источника медиаданных.</summary>
	/// <param name="frame">Структура <see cref="VideoFrame"/>, определяющая видеокадр.</param>
	ReadFrameStatus ReadFrame(out VideoFrame frame);

	/// <summary>Переходит на позицию в файле видеопотока, близкую к указанной.</summary>
	/// <param name="position">Время искомого кадра. Позиция будет близка к указанной с избытком.</param>
	void Seek(TimeSpan position);
}
