namespace Localization.Strings
{
    /// <summary>
    /// Server-side message texts; the ones with {0} and {1} placeholders must be formatted by the
    /// caller with that many arguments.
    /// </summary>
    public static class ServerLib
	{
		/// <summary>
		/// HTML подстраница информации о состоянии сервера.
		/// </summary>
		public static string HtmlServerInfoResponse {
			get{return LocalizationManager.Instance.Translate("ServerLib.HtmlServerInfoResponse");}
		}
		
		/// <summary>
		/// Не сконфигурирован HTML-сервер.
		/// </summary>
		public static string HtmlServerNotConfigured {
			get{return LocalizationManager.Instance.Translate("ServerLib.HtmlServerNotConfigured");}
		}
		
		/// <summary>
		/// Неизвестная подстраница, запрашиваемая клиентом.
		/// </summary>
		public static string UnknownInfoChannel {
			get{return LocalizationManager.Instance.Translate("ServerLib.UnknownInfoChannel");}
		}
		
		/// <summary>
		/// Неопознанный тип закрывающего запроса.
		/// </summary>
		public static string UnknowClosingRequest {
			get{return LocalizationManager.Instance.Translate("ServerLib.UnknowClosingRequest");}
		}
		
		/// <summary>
		/// Данный адрес сервера уже зарегистрирован. Возможно ошибка настройки.
		/// </summary>
		public static string ServerIsAlreadyBinded {
			get{return LocalizationManager.Instance.Translate("ServerLib.ServerIsAlreadyBinded");}
		}
		
		/// <summary>
		/// Файл конфигурации не задан или не существует.
		/// </summary>
		public static string ConfigIsNotSet {
			get{return LocalizationManager.Instance.Translate("ServerLib.ConfigIsNotSet");}
		}
		
		/// <summary>
		/// Максимальный объём дискового пространства архива [{0}] Гб должен быть больше [1] Гб.
		/// </summary>
		public static string IncorrectMaxArchiveSize1 {
			// This text takes one argument at {0}; the lower bound is part of the text itself.
			get{return LocalizationManager.Instance.Translate("ServerLib.IncorrectMaxArchiveSize1");}
		}
		
		/// <summary>
		/// Максимальный объём дискового пространства архива [{0}] Гб должен быть меньше [{1}] Гб.
		/// </summary>
		public static string IncorrectMinArchiveSize1 {
			// This text takes two arguments, the configured size at {0} and the bound at {1};
			// passing fewer to string.Format throws a FormatException.
			get{return LocalizationManager.Instance.Translate("ServerLib.IncorrectMinArchiveSize1");}
		}
		
		/// <summary>
		/// Максимальный объём дискового пространства архива [{0}] Гб должен быть больше [{1}] Гб.
		/// </summary>
		public static string IncorrectMaxArchiveSize2 {
			get{return LocalizationManager.Instance.Translate("ServerLib.IncorrectMaxArchiveSize2");}
		}
		
		/// <summary>
		/// Максимальный объём дискового пространства архива [{0}] Гб должен быть меньше [{1}] Гб.
		/// </summary>
		public static string IncorrectMinArchiveSize2 {
			get{return LocalizationManager.Instance.Translate("ServerLib.IncorrectMinArchiveSize2");}
		}
		
		/// <summary>
		/// Новая конфигурация сервера идентична текущей.
		/// </summary>
		public static string ConfigIsSame {
			get{return LocalizationManager.Instance.Translate("ServerLib.ConfigIsSame");}
		}
		
		/// <summary>
		/// Новая конфигурация сервера старее текущей.
		/// </summary>
		public static string NewConfigIsOlderThanCurrent {
			get{return LocalizationManager.Instance.Translate("ServerLib.NewConfigIsOlderThanCurrent");}
		}
		
		/// <summary>
		/// Ошибка версии конфигурации сервера.
		/// </summary>
		public static string NewServerConfigIsVersionProblem {
			get{return LocalizationManager.Instance.Translate("ServerLib.NewServerConfigIsVersionProblem");}
		}
		
		/// <summary>
		/// Неверный идентификатор сервера в конфигурационном файле.
		/// </summary>
		public static string IncorrectServerId {
			get{return LocalizationManager.Instance.Translate("ServerLib.IncorrectServerId");}
		}
		
		/// <summary>
		/// Несоответствие версии сервера (x86) и версии лицензии (x64).
		/// </summary>
		public static string IncorrectLicence32BitOn64BitServer {
			get{return LocalizationManager.Instance.Translate("ServerLib.IncorrectLicence32BitOn64BitServer");}
		}
		
		/// <summary>
		/// Сообщение №{0} не зарегистрировано.
		/// </summary>
		public static string MsgFileNotRegistered {
			// The message number is passed in at {0} by the caller.
			get{return LocalizationManager.Instance.Translate("ServerLib.MsgFileNotRegistered");}
		}
		
		/// <summary>
		/// Файл со строками ресурсов не задан.
		/// </summary>
		public static string MsgFileIsNotSet {
			get{return LocalizationManager.Instance.Translate("ServerLib.MsgFileIsNotSet");}
		}
		
		/// <summary>
		/// Неверный формат конфигурационного файла. Один или несколько обязательных параметров не найдены.
		/// </summary>
		public static string WrongCommonConfigSchema {
			get{return LocalizationManager.Instance.Translate("ServerLib.WrongCommonConfigSchema");}
		}
		
		/// <summary>
		/// Неверный формат файла конфигурации сервера. Один или несколько обязательных параметров не найдены.
		/// </summary>
		public static string WrongServerSettingsSchema {
			get{return LocalizationManager.Instance.Translate("ServerLib.WrongServerSettingsSchema");}
		}
		
		/// <summary>
		/// Дисковая система, на которой находится папка Archive, отсоединена (сервер запущен без подключения дисковой системы).
		/// </summary>
		public static string UnavailableArchiveDrive {
			get{return LocalizationManager.Instance.Translate("ServerLib.UnavailableArchiveDrive");}
		}
		
		/// <summary>
		/// Указанная в конфигурационном файле дисковая система не подключена.
		/// </summary>
		public static string WrongServerNetworkDiskSettings {
			get{return LocalizationManager.Instance.Translate("ServerLib.WrongServerNetworkDiskSettings");}
		}
		/// <summary>
		/// A nested class adds its name to the key, giving
		/// "ServerLib.CheckLogicDriveRequestProcessor.Begin".
		/// </summary>
		public static class CheckLogicDriveRequestProcessor
		{
			/// <summary>
			/// Запущена проверка подключения логического диска..
			/// </summary>
			public static string Begin {
				get{return LocalizationManager.Instance.Translate("ServerLib.CheckLogicDriveRequestProcessor.Begin");}
			}
		}
		public static class ServerWorker
		{
			/// <summary>
			/// These three properties carry no summary; their keys follow the same
			/// ServerLib.ServerWorker path as the rest of this class.
			/// </summary>
			public static string ConfiguratorWrongVersion {
				get{return LocalizationManager.Instance.Translate("ServerLib.ServerWorker.ConfiguratorWrongVersion");}
			}
			
			public static string WebClientLink {
				get{return LocalizationManager.Instance.Translate("ServerLib.ServerWorker.WebClientLink");}
			}
			
			public static string NewWebClientLink {
				get{return LocalizationManager.Instance.Translate("ServerLib.ServerWorker.NewWebClientLink");}
			}
			
			/// <summary>
			/// Wrong type
			/// </summary>
			public static string WrongType {
				get{return LocalizationManager.Instance.Translate("ServerLib.ServerWorker.WrongType");}
			}
			
			/// <summary>
			/// http://{0}&lt;/br&gt;\nhttp://{0}/Install/CMSetup.exe -server &lt;Address&gt; [-port &lt;Port&gt;] [-test] [-path &lt;Path&gt;]&lt;/br&gt;\n
			/// </summary>
			public static string WebClientWithInstallLink {
				// The text holds escaped HTML line breaks and a {0} host placeholder, so it is
				// meant to be formatted with one argument and written into an HTML page.
				get{return LocalizationManager.Instance.Translate("ServerLib.ServerWorker.WebClientWithInstallLink");}
			}
		}
	}
}
