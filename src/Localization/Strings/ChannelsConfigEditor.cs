namespace Localization.Strings
{
	public static partial class Configurator
	{
		/// <summary>
		/// Редактор конфигурации объектов и каналов
		/// </summary>
		public static class ChannelsConfigEditor
		{
			/// <summary>
			/// Камера
			/// </summary>
			public static string AddChannelMenuItem
			{
				// The property name and the documented text differ: AddChannelMenuItem is
				// documented as "Камера". Only the key string decides which text comes back.
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.AddChannelMenuItem"); }
			}
			
			/// <summary>
			/// Сценарии управления
			/// </summary>
			public static string AddSecurityObjectMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.AddSecurityObjectMenuItem"); }
			}
			
			/// <summary>
			/// Вы действительно хотите выделить все объекты и камеры?
			/// </summary>
			public static string AllSecurityObjectsAndChannelsSelected
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.AllSecurityObjectsAndChannelsSelected"); }
			}
			
			/// <summary>
			/// Наименование камеры
			/// </summary>
			public static string ChannelName
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.ChannelName"); }
			}
			
			/// <summary>
			/// Файлы конфигурации камер (*.ccfg)|*.ccfg|Все файлы (*.*)|*.*
			/// </summary>
			public static string ChannelsConfigDialogFilter
			{
				// The documented value has the FileDialog.Filter form, with description and
				// pattern pairs separated by "|". A translation with an odd number of parts makes
				// the Filter setter throw an ArgumentException.
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.ChannelsConfigDialogFilter"); }
			}
			
			/// <summary>
			/// Ошибка при загрузке файла конфигурации камер
			/// </summary>
			public static string ChannelsConfigLoadError
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.ChannelsConfigLoadError"); }
			}
			
			/// <summary>
			/// Ошибка при сохранении файла конфигурации камер
			/// </summary>
			public static string ChannelsConfigSaveError
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.ChannelsConfigSaveError"); }
			}
			
			/// <summary>
			/// Свернуть все
			/// </summary>
			public static string CollapseAllMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CollapseAllMenuItem"); }
			}
			
			/// <summary>
			/// Удалить
			/// </summary>
			public static string DeleteMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.DeleteMenuItem"); }
			}
			
			/// <summary>
			/// Вы действительно хотите удалить выбранные объекты и камеры?
			/// </summary>
			public static string ElementDeleteConfirmDialog
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.ElementDeleteConfirmDialog"); }
			}
			
			/// <summary>
			/// Подтверждение действия
			/// </summary>
			public static string ElementDeleteConfirmDialogTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.ElementDeleteConfirmDialogTitle"); }
			}
			
			/// <summary>
			/// Ошибка
			/// </summary>
			public static string Error
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.Error"); }
			}
			
			/// <summary>
			/// Развернуть все
			/// </summary>
			public static string ExpandAllMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.ExpandAllMenuItem"); }
			}
			
			/// <summary>
			/// Загрузить конфигурацию камер
			/// </summary>
			public static string LoadChannelsConfigMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.LoadChannelsConfigMenuItem"); }
			}
			
			/// <summary>
			/// Зона детектора
			/// </summary>
			public static string MDZoneDefaultName
			{
				// The returned text is documented as a default zone name. Callers get one fixed
				// string per language, with no number or suffix added here.
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.MDZoneDefaultName"); }
			}
			
			/// <summary>
			/// Переместить вниз
			/// </summary>
			public static string MoveDownMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.MoveDownMenuItem"); }
			}
			
			/// <summary>
			/// Shift + Down
			/// </summary>
			public static string MoveDownMenuItemInputGesture
			{
				// The gesture text is only a looked-up caption. Changing the translation changes
				// what is shown, not which keys trigger the move.
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.MoveDownMenuItemInputGesture"); }
			}
			
			/// <summary>
			/// Переместить вверх
			/// </summary>
			public static string MoveUpMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.MoveUpMenuItem"); }
			}
			
			/// <summary>
			/// Shift + Up
			/// </summary>
			public static string MoveUpMenuItemInputGesture
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.MoveUpMenuItemInputGesture"); }
			}
			
			/// <summary>
			/// Открыть в браузере
			/// </summary>
			public static string OpenInBrowserMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.OpenInBrowserMenuItem"); }
			}
			
			/// <summary>
			/// Переименовать
			/// </summary>
			public static string RenameMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.RenameMenuItem"); }
			}
			
			/// <summary>
			/// Сохранить конфигурацию камер
			/// </summary>
			public static string SaveChannelsConfigMenuItem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.SaveChannelsConfigMenuItem"); }
			}
			
			/// <summary>
			/// Название объекта
			/// </summary>
			public static string SecurityObjectName
			{
				get {return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.SecurityObjectName");}
			}

			/// <summary>
			/// Копировать
			/// </summary>
			public static string CopyMenuItem
			{
				get {return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CopyMenuItem");}
			}

			/// <summary>
			/// Вырезать
			/// </summary>
			public static string CutMenuItem
			{
				get {return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CutMenuItem");}
			}

			/// <summary>
			/// Вставить
			/// </summary>
			public static string PasteMenuItem
			{
				get {return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.PasteMenuItem");}
			}

			/// <summary>
			/// Поиск IP камер
			/// </summary>
			public static string CameraSearchTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CameraSearchTitle"); }
			}

			/// <summary>
			/// Сетевое сканирование
			/// </summary>
			public static string CameraSearchSubTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CameraSearchSubTitle"); }
			}

			/// <summary>
			/// Поиск (только сетевое сканирование)
			/// </summary>
			public static string CameraSearchButtonHint
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CameraSearchButtonHint"); }
			}

			/// <summary>
			/// Добавлять камеры здесь
			/// </summary>
			public static string ClickHereFindCamerasBallon
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.ClickHereFindCamerasBallon"); }
			}
			/// <summary>
			/// Копировать RTSP-ссылку потока видеокамеры
			/// </summary>
			public static string CopyMainStreamRtspUrl {
				get {
					// These four keys differ only in their stream prefix: Main, Alt, SecondAlt,
					// ThirdAlt. They line up with the main stream and the three alternative
					// streams.
					return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CopyMainStreamRtspUrl");
				}
			}
			/// <summary>
			/// Копировать RTSP-ссылку 1-го альтернативного потока видеокамеры
			/// </summary>
			public static string CopyAltStreamRtspUrl {
				get {
					return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CopyAltStreamRtspUrl");
				}
			}
			/// <summary>
			/// Копировать RTSP-ссылку 2-го альтернативного потока видеокамеры
			/// </summary>
			public static string CopySecondAltStreamRtspUrl {
				get {
					return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CopySecondAltStreamRtspUrl");
				}
			}
			/// <summary>
			/// Копировать RTSP-ссылку 3-го альтернативного потока видеокамеры
			/// </summary>
			public static string CopyThirdAltStreamRtspUrl {
				get {
					return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.CopyThirdAltStreamRtspUrl");
				}
			}

			/// <summary>
			/// На удаление
			/// </summary>
			public static string NeedDelete
			{ 
				// The getter follows the same pattern as the others in this class: a fresh lookup
				// on every read, under the ChannelsConfigEditor prefix.
				get {return LocalizationManager.Instance.Translate("Configurator.ChannelsConfigEditor.NeedDelete");}
			}
		}
	}
}
