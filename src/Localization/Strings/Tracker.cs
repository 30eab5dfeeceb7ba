namespace Localization.Strings
{
	using System.Resources;
    
    /// <summary>
    /// Keys in this file start with "Tracker.", so these classes do not clash with the plugin
    /// classes of the same names elsewhere in this namespace.
    /// </summary>
    public static class Tracker
	{
		/// <summary>
		/// This nested Plugins class is a different type from the top-level Plugins class, since it
		/// sits inside Tracker.
		/// </summary>
		public static class Plugins
		{
			/// <summary>
			/// Трекер
			/// </summary>
			public static string TrackerPluginName {
				get{return LocalizationManager.Instance.Translate("Tracker.Plugins.TrackerPluginName");}
			}
			
			/// <summary>
			/// Счетчик людей
			/// </summary>
			public static string PCCountingPluginName {
				get{return LocalizationManager.Instance.Translate("Tracker.Plugins.PCCountingPluginName");}
			}
			
			/// <summary>
			/// Трекер (Внутренний)
			/// </summary>
			public static string TrackerInternalPluginName {
				get{return LocalizationManager.Instance.Translate("Tracker.Plugins.TrackerInternalPluginName");}
			}
			
			/// <summary>
			/// Счетчик людей (Внутренний)
			/// </summary>
			public static string PCCountingInternalPluginName {
				get{return LocalizationManager.Instance.Translate("Tracker.Plugins.PCCountingInternalPluginName");}
			}
			
			/// <summary>
			/// тело
			/// </summary>
			public static string Body {
				get{return LocalizationManager.Instance.Translate("Tracker.Plugins.Body");}
			}
			
			/// <summary>
			/// ноги
			/// </summary>
			public static string Legs {
				get{return LocalizationManager.Instance.Translate("Tracker.Plugins.Legs");}
			}
			
			/// <summary>
			/// спина
			/// </summary>
			public static string Back {
				get{return LocalizationManager.Instance.Translate("Tracker.Plugins.Back");}
			}
		}
		public static class Visualisator
		{
			/// <summary>
			/// показывать треки объектов
			/// </summary>
			public static string ShowTracks {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.ShowTracks");}
			}
			
			/// <summary>
			/// показывать зоны
			/// </summary>
			public static string ShowZones {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.ShowZones");}
			}
			
			/// <summary>
			/// показывать контуры объектов
			/// </summary>
			public static string ShowObjects {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.ShowObjects");}
			}
			
			/// <summary>
			/// Трекинг
			/// </summary>
			public static string Tracking {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.Tracking");}
			}
			
			/// <summary>
			/// показывать линию пересечения
			/// </summary>
			public static string ShowIntersectionLinePC {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.ShowIntersectionLinePC");}
			}
			
			/// <summary>
			/// показывать треки
			/// </summary>
			public static string ShowTracksPC {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.ShowTracksPC");}
			}
			
			/// <summary>
			/// сбрасывать при старте события
			/// </summary>
			public static string SetTime0PC {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.SetTime0PC");}
			}
			
			/// <summary>
			/// Счетчик людей 
			/// </summary>
			public static string PeopleCounting {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.PeopleCounting");}
			}
			
			/// <summary>
			/// Входов
			/// </summary>
			public static string Entering {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.Entering");}
			}
			
			/// <summary>
			/// Выходов
			/// </summary>
			public static string Exiting {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.Exiting");}
			}
			
			/// <summary>
			/// - средняя частота обработки кадров составляет 
			/// </summary>
			public static string AlarmLowFpsMsg1 {
				// AlarmLowFpsMsg1 and AlarmLowFpsMsg2 are the two halves of one message; the
				// caller puts the frame rate between them, so both must be translated to fit that
				// order.
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.AlarmLowFpsMsg1");}
			}
			
			/// <summary>
			/// fps.
			/// </summary>
			public static string AlarmLowFpsMsg2 {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.AlarmLowFpsMsg2");}
			}
			
			/// <summary>
			/// Алерт трекинга 
			/// </summary>
			public static string TrackingAlertEventComment {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.TrackingAlertEventComment");}
			}
			
			/// <summary>
			/// Низкая производительность обработки видео 
			/// </summary>
			public static string AlarmLowFpsMsgShort {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.AlarmLowFpsMsgShort");}
			}
			
			/// <summary>
			/// Вход
			/// </summary>
			public static string Entrance {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.Entrance");}
			}
			
			/// <summary>
			/// Выход
			/// </summary>
			public static string Exit {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.Exit");}
			}
			
			/// <summary>
			/// Ошибка при работе нейросетевого движка на канале 
			/// </summary>
			public static string NNEngineErrorHeader {
				// The text ends with a space so the caller can append the channel directly after
				// it.
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.NNEngineErrorHeader");}
			}
			
			/// <summary>
			/// Показывать тексты предупреждений
			/// </summary>
			public static string ShowWarningMessages {
				get{return LocalizationManager.Instance.Translate("Tracker.Visualisator.ShowWarningMessages");}
			}
		}
		/// <summary>
		/// These are column labels for saved data; changing a translation changes the header text
		/// written out, not the key.
		/// </summary>
		public static class AutoSave
		{
			/// <summary>
			/// Регион
			/// </summary>
			public static string Region {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.Region");}
			}
			
			/// <summary>
			/// Филиал
			/// </summary>
			public static string Filial {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.Filial");}
			}
			
			/// <summary>
			/// Код
			/// </summary>
			public static string Code {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.Code");}
			}
			
			/// <summary>
			/// Идентификатор
			/// </summary>
			public static string Id {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.Id");}
			}
			
			/// <summary>
			/// Дата
			/// </summary>
			public static string Date {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.Date");}
			}
			
			/// <summary>
			/// Время
			/// </summary>
			public static string Time {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.Time");}
			}
			
			/// <summary>
			/// Вход
			/// </summary>
			public static string In {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.In");}
			}
			
			/// <summary>
			/// Выход
			/// </summary>
			public static string Out {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.Out");}
			}
			
			/// <summary>
			/// Внутри
			/// </summary>
			public static string Inside {
				get{return LocalizationManager.Instance.Translate("Tracker.AutoSave.Inside");}
			}
		}
	}
}
