namespace Localization.Strings
{
	public static partial class Configurator
	{
		/// <summary>
		/// Окно редактирования конфигурации программы "Настройка ОРИОН Про"
		/// </summary>
		public static partial class CommonConfigEditor
		{
			/// <summary>
			/// Применение
			/// </summary>
			public static string ApplyConfigTabName
			{
				get
				{
					// This file sits outside the Configurator folder, but the class is nested in
					// Configurator. Its keys still start with Configurator.CommonConfigEditor.
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ApplyConfigTabName");
				}
			}
			
			/// <summary>
			/// Камеры и объекты
			/// </summary>
			public static string ChannelsTabName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ChannelsTabName");
				}
			}
			
			/// <summary>
			/// Проверка целостности конфигурации закончилась неудачей. Устраните выделенные ошибки в конфигурации. Вы действительно хотите выйти без сохранения?
			/// </summary>
			public static string CheckingConfigIntegrityError
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.CheckingConfigIntegrityError");
				}
			}
			
			/// <summary>
			/// Карты
			/// </summary>
			public static string MapsTabName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.MapsTabName");
				}
			}
			
			/// <summary>
			/// Серверы
			/// </summary>
			public static string ServersTabName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ServersTabName");
				}
			}
			
			/// <summary>
			/// Пользователи
			/// </summary>
			public static string UsersNGroupsTabName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.UsersNGroupsTabName");
				}
			}
			
			/// <summary>
			/// Вы действительно хотите выйти без сохранения?
			/// </summary>
			public static string CloseConfirm
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.CloseConfirm");
				}
			}
			
			/// <summary>
			/// Планы зон и секторов
			/// </summary>
			public static string PlansTabName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.PlansTabName");
				}
			}
			
			/// <summary>
			/// Другие настройки
			/// </summary>
			public static string OtherSettingsTabName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.OtherSettingsTabName");
				}
			}

			/// <summary>
			/// Настройки архива
			/// </summary>
			public static string ConfiguratorHelpButtonTextArchiveSettings
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpButtonTextArchiveSettings");
				}
			}

			/// <summary>
			/// Назначение архива на системном диске Windows запрещено.
			/// Необходимо указать путь к дополнительному хранилищу, создав логический раздел,
			/// или предварительно подключив внешний накопитель.
			/// </summary>
			public static string ConfiguratorHelpTextArchiveOnSystemDrive
			{
				get
				{
					// The documented text spans three lines under one key, so any line breaks in
					// the result come from the resource entry, not from this code.
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpTextArchiveOnSystemDrive");
				}
			}

			/// <summary>
			/// Неправильный путь
			/// </summary>
			public static string ConfiguratorHelpHeaderArchiveOnSystemDrive
			{
				get
				{
					// Header and body texts for the same help message are separate keys, such as
					// ...HeaderArchiveOnSystemDrive and ...TextArchiveOnSystemDrive. Both need
					// entries in every language.
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpHeaderArchiveOnSystemDrive");
				}
			}

			/// <summary>
			/// Нет подходящего накопителя
			/// </summary>
			public static string ConfiguratorHelpHeaderBadDrives
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpHeaderBadDrives");
				}
			}

			/// <summary>
			/// Подходящий накопитель отсутствует в списке
			/// </summary>
			public static string ConfiguratorHelpHeaderNoArchiveDrives
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpHeaderNoArchiveDrives");
				}
			}

			/// <summary>
			/// Конфигурация изменена
			/// </summary>
			public static string ConfiguratorHelpHeaderConfigChanged
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpHeaderConfigChanged");
				}
			}

			/// <summary>
			/// Для получения подробной информации о проведенных изменениях перейдите на соответствующую закладку
			/// </summary>
			public static string ConfiguratorHelpTextConfigChanged
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.CommonConfigEditor.ConfiguratorHelpTextConfigChanged");
				}
			}
		}
	}
}
