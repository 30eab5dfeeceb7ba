namespace Localization.Strings
{
	public static partial class Configurator
	{
		/// <summary>
		/// Окно результата тестирования связи с серверами видеонаблюдения
		/// </summary>
		public static class CheckServersStatesForm
		{
			/// <summary>
			/// В ожидании проверки...
			/// </summary>
			public static string InCheckingStatus
			{
				get { return LocalizationManager.Instance.Translate("Configurator.CheckServersStatesForm.InCheckingStatus"); }
			}

			/// <summary>
			/// Проверьте факт принадлежности адреса лицензии и наличие/отсутствие конфигурируемого сервера видеонаблюдения в Вашу систему.
			/// </summary>
			public static string ServerBelongsToAnotherSystem
			{
				get { return LocalizationManager.Instance.Translate("Configurator.CheckServersStatesForm.ServerBelongsToAnotherSystem"); }
			}

			/// <summary>
			/// Сервер с {0}
			/// </summary>
			public static string ServerInfo
			{
				// The documented text holds {0}, so callers format it with the server detail.
				// Translations must keep the placeholder.
				get { return LocalizationManager.Instance.Translate("Configurator.CheckServersStatesForm.ServerInfo"); }
			}

			/// <summary>
			/// Внимание! Среди общих серверов ОРИОН Про нет сервера с адресом {0}
			/// </summary>
			public static string ServerIsNotConfigured
			{
				// The documented text ends with a {0} address slot, so string.Format is applied by
				// the caller. Dropping {0} from a translation silently loses the address.
				get { return LocalizationManager.Instance.Translate("Configurator.CheckServersStatesForm.ServerIsNotConfigured"); }
			}

			/// <summary>
			/// Проверка настроек серверов
			/// </summary>
			public static string WindowTitle
			{
				get { return LocalizationManager.Instance.Translate("Configurator.CheckServersStatesForm.WindowTitle"); }
			}
		}
	}
}
