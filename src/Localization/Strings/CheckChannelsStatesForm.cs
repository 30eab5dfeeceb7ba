namespace Localization.Strings
{
	public static partial class Configurator
	{
		/// <summary>
		/// Форма результата тестирования камер
		/// </summary>
		public static class CheckChannelsStatesForm
		{
			/// <summary>
			/// Текстовый файл (*.txt)|*.txt|Все файлы (*.*)|*.*
			/// </summary>
			public static string ExportDialogFilter1
			{
				// The documented value is a FileDialog.Filter pair list for text export. A
				// translation must keep the "|" separators in pairs, or assigning it to Filter
				// throws.
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.ExportDialogFilter1"); }
			}

			/// <summary>
			/// HTML-файл (*.html)|*.html|Все файлы (*.*)|*.*
			/// </summary>
			public static string ExportDialogFilter2
			{
				// This is a second filter, for HTML export, kept as its own key. The two export
				// formats can be offered separately, each with its own translated description.
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.ExportDialogFilter2"); }
			}

			/// <summary>
			/// Ошибка при экспорте
			/// </summary>
			public static string ExportError
			{
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.ExportError"); }
			}

			/// <summary>
			/// Ошибка
			/// </summary>
			public static string ExportErrorTtitle
			{
				// The key keeps the spelling "Ttitle". A resource entry under the corrected
				// spelling would not be found.
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.ExportErrorTtitle"); }
			}

			/// <summary>
			/// Формат потока не указан
			/// </summary>
			public static string StreamFormatNotSelected
			{
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.StreamFormatNotSelected"); }
			}

			/// <summary>
			/// Основной RTSP поток
			/// </summary>
			public static string MainRtspUrl
			{
				// The four RTSP labels use keys that differ only by their ordinal prefix. Adding a
				// stream means adding both a property and a resource entry.
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.MainRtspUrl"); }
			}

			/// <summary>
			/// Альтернативный RTSP поток
			/// </summary>
			public static string AlternativeRtspUrl
			{
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.AlternativeRtspUrl"); }
			}

			/// <summary>
			/// Альтернативный RTSP поток 2
			/// </summary>
			public static string SecondAlternativeRtspUrl
			{
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.SecondAlternativeRtspUrl"); }
			}

			/// <summary>
			/// Альтернативный RTSP поток 3
			/// </summary>
			public static string ThirdAlternativeRtspUrl
			{
				get { return LocalizationManager.Instance.Translate("Configurator.CheckChannelsStatesForm.ThirdAlternativeRtspUrl"); }
			}
		}
	}
}
