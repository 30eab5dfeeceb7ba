namespace Localization.Strings
{
	public static partial class Configurator
	{
		/// <summary>
		/// Редактор настроек камер
		/// </summary>
		public static partial class ChannelSettingsEditor
		{
			/// <summary>
			/// IPv6 enable tooltip
			/// </summary>
			public static string IsIpv6EnabledToolTip
			{
				// The getter calls Translate on every read and keeps no copy, so callers get
				// whatever text LocalizationManager.Instance returns at that moment.
				get
				{
					// The key is built from the nesting path, Configurator.ChannelSettingsEditor
					// plus the property name. It must match the resource entry character for
					// character, so renaming the property does not rename the key.
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IsIpv6EnabledToolTip");
				}
			}

			/// <summary>
			/// Очистить настройки
			/// </summary>
			public static string ClearSettingsButtonCaption
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ClearSettingsButtonCaption");
				}
			}

			/// <summary>
			/// Нажатие этой кнопки удалит все настройки и из бренда и модели
			/// </summary>
			public static string ClearSettingsButtonHint
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ClearSettingsButtonHint");
				}
			}

			/// <summary>
			/// Вы действительно хотите удалить все настройки: и параметры подключения для камеры, и те, которые относятся к бренду и модели камеры?
			/// </summary>
			public static string ClearSettingsDialogText
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ClearSettingsDialogText");
				}
			}
			
			/// <summary>
			/// Информация о доступности сценариев мобильных Push-уведомлений:
			/// </summary>
			public static string MobilePushScenarioActionHintCaption
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MobilePushScenarioActionHintCaption");
				}
			}
			
			/// <summary>
			/// * Сценарии сохранения видео с камеры;
			/// * Сценарий ведения логов.
			/// </summary>
			public static string MobilePushScenarioActionHintText
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MobilePushScenarioActionHintText");
				}
			}

			/// <summary>
			/// Расширенное тестирование камер {0}
			/// </summary>
			public static string ExtensiveTesting
			{
				get
				{
					// The documented text ends with a {0} placeholder, so callers pass the result
					// through string.Format. Every translation must keep exactly one {0}, or the
					// formatting call changes or fails.
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ExtensiveTesting");
				}
			}

			/// <summary>
			/// Необходимо для проверки работы камеры с более длинными профилями
			/// </summary>
			public static string ExtensiveTestingToolTip
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ExtensiveTestingToolTip");
				}
			}

			/// <summary>
			/// MJPEG
			/// </summary>
			public static string StreamFormatMJPEG
			{
				get 
				{
					// The stream format names are looked up like any other caption. Each language
					// entry must still hold a format name, such as MJPEG, since no fixed value is
					// returned here.
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.StreamFormatMJPEG"); 
				}
			}
			
			/// <summary>
			/// MPEG4 Part2
			/// </summary>
			public static string StreamFormatMPEG4_Part2
			{
				get 
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.StreamFormatMPEG4_Part2"); 
				}
			}

			/// <summary>
			/// H.264
			/// </summary>
			public static string StreamFormatH264
			{
				get 
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.StreamFormatH264"); 
				}
			}

			/// <summary>
			/// H.265
			/// </summary>
			public static string StreamFormatH265
			{
				get 
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.StreamFormatH265"); 
				}
			}
			
			/// <summary>
			/// Не задан либо альтернативный RTSP поток основных настроек RTSP потока камеры либо альтернативный RTSP поток настроек RTSP потока внешней системы безопасности
			/// </summary>
			public static string TooltipWarningTestAltStreamNotSetted
			{
				get 
				{
					// The key keeps the spelling "NotSetted" as it stands. Correcting the property
					// name alone would break the match with the resource entry.
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningTestAltStreamNotSetted"); 
				}
			}

			/// <summary>
			/// Возможно указано неверно значение производителя и модели устройства на закладке "Камера".
			/// </summary>
			public static string UnsupportedCameraHint
			{
				get 
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UnsupportedCameraHint"); 
				}
			}

			/// <summary>
			/// Укажите собственные настройки на закладке "Соединение".
			/// </summary>
			public static string CameraNotListed
			{
				get 
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraNotListed"); 
				}
			}

			/// <summary>
			/// В данной камере используется встроенный детектор движения. Рекомендуется включать данный детектор вместо аналогичного на Сервере видеонаблюдения.
			/// </summary>
			public static string CameraBuiltInMotionDetectorWarning
			{
				get 
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraBuiltInMotionDetectorWarning"); 
				}
			}

			/// <summary>
			/// При отключённой прореживательной очистке архива лучше не использовать данный режим
			/// </summary>
			public static string ArchiveNotThinningConditionText
			{
				get 
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveNotThinningConditionText"); 
				}
			}

			/// <summary>
			/// Путь для медиа-контента
			/// </summary>
			public static string MediaPath
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MediaPath"); }
			}

			/// <summary>
			/// Транспортный протокол
			/// </summary>
			public static string RtspTransport
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RtspTransport"); }
			}

			/// <summary>
			/// Использовать настройки сессии Keep-Alive для устройства
			/// </summary>
			public static string UseKeepAliveSettings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseKeepAliveSettings"); }
			}

			/// <summary>
			/// По умолчанию
			/// </summary>
			public static string DefaultRtspTransport
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DefaultRtspTransport"); }
			}

			/// <summary>
			/// MxPEG
			/// </summary>
			public static string StreamFormatMxPeg
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.StreamFormatMxPeg"); }
			}

			/// <summary>
			/// Ошибки
			/// </summary>
			public static string Errors
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Errors"); }
			}
			
			/// <summary>
			/// Модель не выбрана
			/// </summary>
			public static string ModelNotSelected
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ModelNotSelected"); }
			}
			
			/// <summary>
			/// Производитель не выбран
			/// </summary>
			public static string BrandNotSelected
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.BrandNotSelected"); }
			}
			
			/// <summary>
			/// Камера
			/// </summary>
			public static string Camera
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Camera"); }
			}
			
			/// <summary>
			/// Видеосервер
			/// </summary>
			public static string Videoserver
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Videoserver"); }
			}
			
			/// <summary>
			/// Адрес устройства не указан
			/// </summary>
			public static string DeviceAddressNotSpecified
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DeviceAddressNotSpecified"); }
			}
			
			/// <summary>
			/// Логин устройства не указан
			/// </summary>
			public static string DeviceLoginNotSpecified
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DeviceLoginNotSpecified"); }
			}
			
			/// <summary>
			/// Сервер не выбран
			/// </summary>
			public static string ServerIsNotSelected
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ServerIsNotSelected"); }
			}
			
			/// <summary>
			/// Для выбранной модели не заданы настройки обходов
			/// </summary>
			public static string PtzToursSettings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.PtzToursSettings"); }
			}
			
			/// <summary>
			/// Соединение
			/// </summary>
			public static string Connection
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Connection"); }
			}
			
			/// <summary>
			/// Архив
			/// </summary>
			public static string Archive
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Archive"); }
			}
			
			/// <summary>
			/// Аналитика
			/// </summary>
			public static string Analytics
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Analytics"); }
			}
			
			/// <summary>
			/// Расписание и сценарии
			/// </summary>
			public static string ScheduledTaskAndScenarios
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ScheduledTaskAndScenarios"); }
			}
			
			/// <summary>
			/// Внешние системы
			/// </summary>
			public static string ExternalSystems
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ExternalSystems"); }
			}

			
			/// <summary>
			/// Дополнительные настройки
			/// </summary>
			public static string AdditionalSettings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AdditionalSettings"); }
			}
			
			/// <summary>
			/// Модель
			/// </summary>
			public static string Model
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Model"); }
			}

			/// <summary>
			/// Открыть в браузере
			/// </summary>
			public static string OpenInBrowser
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.OpenInBrowser"); }
			}
			
			/// <summary>
			/// Основные
			/// </summary>
			public static string BasicSettings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.BasicSettings"); }
			}
			
			/// <summary>
			/// Параметры порта
			/// </summary>
			public static string PortSettings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.PortSettings"); }
			}

			/// <summary>
			/// Сервер
			/// </summary>
			public static string Server
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Server"); }
			}

			/// <summary>
			/// Управление камерой
			/// </summary>
			public static string PtzCapabilities
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.PtzCapabilities"); }
			}
			
			/// <summary>
			/// Прием звука
			/// </summary>
			public static string SoundReception
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.SoundReception"); }
			}
			
			/// <summary>
			/// Параметры видеопотоков
			/// </summary>
			public static string VideoStreamSettings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.VideoStreamSettings"); }
			}
			
			/// <summary>
			/// Включить альтернативный поток
			/// </summary>
			public static string UseAltStream
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseAltStream"); }
			}
			
			/// <summary>
			/// Формат основного потока
			/// </summary>
			public static string MainStreamFormat
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MainStreamFormat"); }
			}
			
			/// <summary>
			/// Формат дополнительного потока
			/// </summary>
			public static string AltStreamFormat
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AltStreamFormat"); }
			}

			/// <summary>
			/// Канал не был протестирован после изменения настроек канала
			/// </summary>
			public static string ChannelWasNotTestedAfterChangingSettings
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ChannelWasNotTestedAfterChangingSettings"); }
			}
			
			/// <summary>
			/// Критическая ошибка при инициализации процесса тестирования
			/// </summary>
			public static string CriticalErrorDuringTesting
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CriticalErrorDuringTesting"); }
			}
			
			/// <summary>
			/// Тестирование
			/// </summary>
			public static string Testing
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Testing"); }
			}
			
			/// <summary>
			/// Результат
			/// </summary>
			public static string Results
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Results"); }
			}
			
			/// <summary>
			/// Открыть предпросмотр в полноэкранном режиме
			/// </summary>
			public static string OpenPreviewInFullScreen
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.OpenPreviewInFullScreen"); }
			}
			
			/// <summary>
			/// Внимание! В лицензии Видеорегистратора не указана возможность записи
			/// </summary>
			public static string VideoRegistratorWithLicense
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.VideoRegistratorWithLicense"); }
			}

			/// <summary>
			/// Внимание! Детектор движения выключен, но запись включена. Это приведет к непрерывной записи с камеры.
			/// В случае служебной необходимости Вы можете продолжить. 
			/// В противном случае, рекомендуется включить режим "только вручную" и использовать сценарий при наступлении события "Запись включена".
			/// </summary>
			public static string AttentionMdNotEnabledButRecordIsOn
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AttentionMdNotEnabledButRecordIsOn"); }
			}

			/// <summary>
			/// Внимание! Из лицензии для текущего Сервера видеонаблюдения выделено недостаточное количество камер. 
			/// Вы не сможете включить эти настройки канала до тех пор, пока не перераспределите лицензию или не обновите ее.
			/// </summary>
			public static string LicenseErrorForCurrentRegistratorsServer
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.LicenseErrorForCurrentRegistratorsServer"); }
			}
			/// <summary>
			/// Внимание! Включенный режим "Архив с устройства" противоречит следующим параметрам:
			/// 1. Запись - запись не будет производиться.
			/// 2. Детектор движения - запись не будет производиться по событию от детектора движения.
			/// 3. Аналитика.Срабатывание аналитики - запись не будет производиться по событию от аналитики.
			/// Для сохранения настроек укажите в качестве "Режим записи" - "Только вручную" или "Детектор движения и вручную".
			/// </summary>
			public static string DeviceRecorderModeIsOn
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DeviceRecorderModeIsOn"); }
			}

			/// <summary>
			/// Внимание! После сохранения настроек канала невозможно вернуться к обычному режиму архивирования.
			/// Вы точно уверены, что камера поддерживает стандарт ONVIF и используется в качестве устройства записи?
			/// </summary>
			public static string CannotTurnOffUseDeviceArchive
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CannotTurnOffUseDeviceArchive"); }
			}

			/// <summary>
			/// Детектор движения и вручную
			/// </summary>
			public static string MdAndManualMode
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MdAndManualMode"); }
			}

			/// <summary>
			/// Только вручную
			/// </summary>
			public static string OnlyManualMode
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.OnlyManualMode"); }
			}

			/// <summary>
			/// Дополнительные настройки камер
			/// </summary>
			public static string AdditionalSettingsHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AdditionalSettingsHeader"); }
			}

			/// <summary>
			/// Если стоит галочка, то как только появится запись звука, это будет отображено в архиве.
			/// </summary>
			public static string SoundRecordingEnablingHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.SoundRecordingEnablingHelp"); }
			}

			/// <summary>
			/// Предзапись
			/// </summary>
			public static string PreRecording
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.PreRecording"); }
			}

			/// <summary>
			/// Запись
			/// </summary>
			public static string RecordingPart
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RecordingPart"); }
			}

			/// <summary>
			/// Постзапись
			/// </summary>
			public static string PostRecording
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.PostRecording"); }
			}

			/// <summary>
			/// {0} сек
			/// </summary>
			public static string FormattedSecondStr
			{
				// The documented text is "{0} сек", so callers supply the number of seconds. For
				// example, formatting with 5 gives "5 сек" in this language.
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FormattedSecondStr"); }
			}

			/// <summary>
			/// Устанавливает предзапись, запись, постзапись, отделенные от времени создания события.
			/// </summary>
			public static string RecordingHelp
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RecordingHelp"); }
			}

			/// <summary>
			/// Установка потока с камеры, которое записывается в базу данных. Если камера поддерживает встроенный Детектор движения, то рекомендуется записывать в архив с камеры. Это будет снижать нагрузку на работу Сервера видеонаблюдения.
			/// </summary>
			public static string ThinningFps
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ThinningFps"); }
			}

			/// <summary>
			/// Время хранения архива
			/// </summary>
			public static string ArchiveStorageTimeHeader
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveStorageTimeHeader"); }
			}

			/// <summary>
			/// Прореживание архива основных потоков.
			/// </summary>
			public static string FilterFpsH264OrMjpegEnable
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FilterFpsH264OrMjpegEnable"); }
			}

			/// <summary>
			/// Управление камерой
			/// </summary>
			public static string PtzCheckTitle
			{
				get {return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.PtzCheckTitle");}
			}
			/// <summary>
			/// Тип устройства
			/// </summary>
			public static string DeviceType
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DeviceType");
				}
			}
			/// <summary>
			/// Тип устройства не выбран
			/// </summary>
			public static string TypeNotSelected {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TypeNotSelected"); } }
			/// <summary>
			/// Видеодомофон
			/// </summary>
			public static string Doorphone {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Doorphone"); } }
			/// <summary>
			/// Устройство
			/// </summary>
			public static string Device {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Device"); } }

			/// <summary>
			/// Пароль
			/// </summary>
			public static string NamePassword { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.NamePassword"); } }
			/// <summary>
			/// Серверы
			/// </summary>
			public static string Servers { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Servers"); } }
			/// <summary>
			/// Количество дней для хранения архива
			/// </summary>
			public static string StorageTimeSetterDays { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.StorageTimeSetterDays"); } }
			/// <summary>
			/// Частота записи
			/// </summary>
			public static string RecordingFrequency { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RecordingFrequency"); } }
			/// <summary>
			/// Архив с устройства
			/// </summary>
			public static string UseDeviceArchiveSD {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseDeviceArchiveSD"); } }
			/// <summary>
			/// Сервер видеонаблюдения будет получать по событию от датчика движения группу кадров или длительную видеозапись с последующим его сохранением в своем архиве.
			/// </summary>
			public static string MdAndManualModeHelp {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MdAndManualModeHelp"); } }
			/// <summary>
			/// Сервер видеонаблюдения будет получать видеопоток и сохранять его в своем архиве. Запись будет осуществляться по сценарию управления записью.
			/// </summary>
			public static string OnlyManualModeHelp {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.OnlyManualModeHelp"); } }
			/// <summary>
			/// Сервер видеонаблюдения будет осуществлять запись в постоянном режиме.
			/// </summary>
			public static string RecordAlwaysOnHelp {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RecordAlwaysOnHelp"); } }
			/// <summary>
			/// Сервер видеонаблюдения будет получать по событию от датчика движения группу кадров или длительную видеозапись с последующим его сохранением в своем архиве.
			/// </summary>
			public static string RecordByScheduleHelp {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RecordByScheduleHelp"); } }
			/// <summary>
			/// Настроить время хранения для нескольких каналов
			/// </summary>
			public static string StorageArchiveParamsBtn {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.StorageArchiveParamsBtn"); } }
			/// <summary>
			/// Выбранный обход PTZ пуст
			/// </summary>
			public static string PtzTourIsEmpty {	get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.PtzTourIsEmpty"); } }
			/// <summary>
			/// Переназначено создание пути архива через безопасный менеджер хранения
			/// </summary>
			public static string GeneralServerIsEmptyHelp { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.GeneralServerIsEmptyHelp"); } }
			/// <summary>
			/// Переназначено создание пути архива на сервере ОРИОН Про для доступа к серверу видеонаблюдения, связанному с видеокамерой
			/// </summary>
			public static string GeneralServerIsNotEmptyHelp { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.GeneralServerIsNotEmptyHelp"); } }
			/// <summary>
			/// Очистить все от ранее установленных значений
			/// </summary>
			public static string EmptyStorageArchiveParamsBtn { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.EmptyStorageArchiveParamsBtn"); } }
			/// <summary>
			/// Бронирование
			/// </summary>
			public static string Reservation { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Reservation"); } }
			/// <summary>
			///"Использовать оповещение по электронной почте"
			/// </summary>
			public static string UseEmailNotification { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseEmailNotification"); } }
			/// <summary>
			/// Флажок "Включить DXVA" выключен, т.к. в лицензии Интернет-сервера нет модуля "Интеллектуальная обработка камер".
			/// </summary>
			public static string UseDxvaDisabledHint { get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseDxvaDisabledHint"); } }
			/// <summary>
			/// При выставленном значении ноль архив будет прюеживаться до 1 кадра за период записи.
			/// </summary>
			public static string ArchiveMinDeepnessZeroWarning
			{
				get
				{
					// The key is looked up verbatim. The documented texts give zero a different
					// meaning for the minimum than for the maximum, so the two keys must not be
					// swapped.
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveMinDeepnessZeroWarning");
				}
			}

			/// <summary>
			/// При выставленном значении ноль прюеживание архива выключено.
			/// </summary>
			public static string ArchiveMaxDeepnessZeroWarning
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveMaxDeepnessZeroWarning");
				}
			}
			
			/// <summary>
			/// Внимание! Значение находится за пределами шкалы.
			/// </summary>
			public static string ArchiveMinDeepnessOffSacaleWarning
			{
				get
				{
					// The key keeps the spelling "OffSacale" from the property name. The minimum
					// and maximum keys have separate entries, even though their documented texts
					// are the same.
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveMinDeepnessOffSacaleWarning");
				}
			}
			
			/// <summary>
			/// Внимание! Значение находится за пределами шкалы.
			/// </summary>
			public static string ArchiveMaxDeepnessOffSacaleWarning
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveMaxDeepnessOffSacaleWarning");
				}
			}

			/// <summary>
			/// Основной поток
			/// </summary>
			public static string MainStream
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MainStream"); }
			}

			/// <summary>
			/// Альтернативный поток
			/// </summary>
			public static string AlternativeStream
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AlternativeStream"); }
			}

			/// <summary>
			/// Альтернативный поток 2
			/// </summary>
			public static string SecondAlternativeStream
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.SecondAlternativeStream"); }
			}

			/// <summary>
			/// Альтернативный поток 3
			/// </summary>
			public static string ThirdAlternativeStream
			{
				get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ThirdAlternativeStream"); }
			}

			/// <summary>
			/// Помощь по настройкам модели и бренда камеры
			/// </summary>
			public static class CameraHelp
			{	
				/// <summary>
				/// Модель камеры
				/// </summary>
				public static string ModelHeader
				{
					// Keys for this nested class carry the extra CameraHelp segment, for example
					// Configurator.ChannelSettingsEditor.CameraHelp.ModelHeader.
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.ModelHeader"); }
				}
				
				/// <summary>
				/// Модель камеры - дополнительные настройки подключения или поиска камеры (ONVIF имя, путь к контенту). В противном случае при подключении к камере с самыми минимальными настройками, необходимость в указании модели отсутсвует.
				/// </summary>
				public static string ModelLine1
				{
					// ModelLine1 and ModelLine2 are separate keys, so each line is translated on
					// its own. Joining or splitting them means adding or removing resource entries
					// too.
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.ModelLine1"); }
				}
				
				/// <summary>
				/// Модель устройства определяет параметры PTZ-управления; настройки камеры как устройства записи.
				/// </summary>
				public static string ModelLine2
				{
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.ModelLine2"); }
				}

				/// <summary>
				/// Производитель камеры
				/// </summary>
				public static string BrandHeader
				{
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.BrandHeader"); }
				}
				
				/// <summary>
				/// Данная настройка имеет гораздо большее значение на видеопередачу, по сравнению с моделью камеры.
				/// </summary>
				public static string BrandLine1
				{
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.BrandLine1"); }
				}
				
				/// <summary>
				/// Создано с целью ускорения обработки видео - обертку дополнительных настроек, связанных с аппаратным уровнем камеры не от производителя.
				/// </summary>
				public static string BrandLine2
				{
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.BrandLine2"); }
				}
				
				/// <summary>
				/// Обертка должна быть единой для всех видеокамер производителя и соответствовать его спецификациям.
				/// </summary>
				public static string BrandLine3
				{
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.BrandLine3"); }
				}

				/// <summary>
				/// В случае установки значения "Прочее" в камере или полного отсутствия обертки, видеопоток формируется на программном уровне через FFmpeg.
				/// </summary>
				public static string BrandLine4
				{
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.BrandLine4"); }
				}
				
				/// <summary>
				/// Обертки от брендов: Arecont Vision, Axis, Brikcom, Sanyo, Sony, Tiandy, Yokogawa, а также "Стандартные" (по спецификации ONVIF) для той или иной функции.
				/// </summary>
				public static string BrandLine5
				{
					get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelp.BrandLine5"); }
				}
			}
		}
	}
}
