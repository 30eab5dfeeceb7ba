namespace Localization.Strings
{
    /// <summary>
    /// Строковые ресурсы с пространством имен GUI.
    /// </summary>
    public static partial class GUI
    {
		
		public static partial class ToolPanel
		{
		
	        /// <summary>
	        /// Ресурс "Локальный конфиг".
	        /// </summary>
	        public static string LocalConfigButton
	        {
	            // Each getter calls Translate on every read and keeps no cached copy. A text read
	            // after the current language changes therefore comes from the new language, but
	            // callers that stored an earlier result keep the old text. The key string repeats
	            // the path of the property under GUI, so renaming a property or a nested class
	            // does not change the key. The key has to be edited by hand to stay in step with
	            // the localization files.
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.LocalConfigButton"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Нет".
	        /// </summary>
	        public static string No
	        {
	            // Several classes each have a property named No with its own key. Each key is
	            // looked up on its own, so translating one does not change the other.
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.No"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Показать окно запроса описания события перед автоматической перекомпоновкой ячеек собщений".
	        /// </summary>
	        public static string BeforeGridChange
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.BeforeGridChange"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Секунд(а)".
	        /// </summary>
	        public static string Seconds
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Seconds"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Горячая клавиша для перехода в, из полноэкранного режима".
	        /// </summary>
	        public static string Key
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Key"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отправка сообщений".
	        /// </summary>
	        public static string NotificationChatCaption
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.NotificationChatCaption"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Дополнительные программы".
	        /// </summary>
	        public static string AdditionalPrograms
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.AdditionalPrograms"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отметки на архиве".
	        /// </summary>
	        public static string ArchiveMarks
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.ArchiveMarks"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Меню запуска".
	        /// </summary>
	        public static string MenuTitle
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.MenuTitle"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Help".
	        /// </summary>
	        public static string Help
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.Help"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Все категории".
	        /// </summary>
	        public static string AllCategories
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.AllCategories"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Все уровни".
	        /// </summary>
	        public static string AllPriority
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.AllPriority"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Все типы".
	        /// </summary>
	        public static string AllTypes
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.AllTypes"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Все инициаторы".
	        /// </summary>
	        public static string AllInitiators
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.AllInitiators"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Все события".
	        /// </summary>
	        public static string AllEvents
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.AllEvents"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выход".
	        /// </summary>
	        public static string ExitButton
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.ExitButton"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Редактор видов".
	        /// </summary>
	        public static string ClientViewsEditor
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.ClientViewsEditor"); }
	        }

            /// <summary>
            /// Ресурс "Признак 'Разрешено создавать закрепленные виды' для виджета управления видами".
            /// </summary>
            public static string CanPinnedNewView
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.CanPinnedNewView"); }
            }

            /// <summary>
            /// Ресурс "Личный кабинет".
            /// </summary>
            public static string CloudPersonalArea
            {
                get { return LocalizationManager.Instance.Translate("GUI.ToolPanel.CloudPersonalArea"); }
            }

        }
		
		/// <summary>
		/// The keys in this class start with "GUI.GridMenuActions.", the same as the class path.
		/// New entries should follow that prefix so their lookups find the localization files'
		/// entries.
		/// </summary>
		public static class GridMenuActions
		{
		
	        /// <summary>
	        /// Ресурс "Перейти в полноэкранный режим".
	        /// </summary>
	        public static string FullScreenIn
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.GridMenuActions.FullScreenIn"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выйти из полноэкранного режима".
	        /// </summary>
	        public static string FullScreenOut
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.GridMenuActions.FullScreenOut"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отменить выделение".
	        /// </summary>
	        public static string UnselectViewer
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.GridMenuActions.UnselectViewer"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Назначить ячейкой мониторинга".
	        /// </summary>
	        public static string SetMonitoringAlarmCell
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.GridMenuActions.SetMonitoringAlarmCell"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Обрабатывать локальные сигнал тревоги".
	        /// </summary>
	        public static string IsEnabledLocalChannelAlarm
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.GridMenuActions.IsEnabledLocalChannelAlarm"); }
	        }
	
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.ArchiveExport.". ExportTime and ExportSettings
		/// share the same summary but use different keys, so each returns its own translation.
		/// </summary>
		public static class ArchiveExport
		{
		
	        /// <summary>
	        /// Ресурс "Просмотр архива".
	        /// </summary>
	        public static string PreviewArchive
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.PreviewArchive"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Время экспорта".
	        /// </summary>
	        public static string ExportTime
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.ExportTime"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Время экспорта".
	        /// </summary>
	        public static string ExportSettings
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.ExportSettings"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Статус экспорта".
	        /// </summary>
	        public static string ExportStatus
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.ExportStatus"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Статус ожидания".
	        /// </summary>
	        public static string DefaultExportStatus
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.DefaultExportStatus"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Параметры экспорта".
	        /// </summary>
	        public static string ExportSettings2
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.ExportSettings2"); }
	        }
	
	        /// <summary>
	        /// Ресурс "AVI".
	        /// </summary>
	        public static string McmExportType
	        {
	            // McmExportType and AviExportType have the same summary but read different keys.
	            // Their texts can therefore be translated to differ.
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.McmExportType"); }
	        }
	
	        /// <summary>
	        /// Ресурс "MP4 без временных меток".
	        /// </summary>
	        public static string Mp4NoTimeStampsExportType
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.Mp4NoTimeStampsExportType"); }
	        }
	
	        /// <summary>
	        /// Ресурс "MP4".
	        /// </summary>
	        public static string Mp4ExportType
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.Mp4ExportType"); }
	        }
	
	        /// <summary>
	        /// Ресурс "AVI".
	        /// </summary>
	        public static string AviExportType
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.AviExportType"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Параметры шифрования".
	        /// </summary>
	        public static string EncryptionSettings
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.EncryptionSettings"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выберите ".
	        /// </summary>
	        public static string SelectWatermark
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.SelectWatermark"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Вы хотите добавить ЭП? После экспорта потребуется указать сертификат.".
	        /// </summary>
	        public static string QuestionAboutWatermark
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.QuestionAboutWatermark"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Нужно выбрать файл водяного знака".
	        /// </summary>
	        public static string YouNeedSelectWatermark
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.YouNeedSelectWatermark"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Произошла ошибка при копировании мобильного проигрывателя. Обратитесь в техническую поддержку.".
	        /// </summary>
	        public static string ErrorOfCopyPortablePlayer
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.ErrorOfCopyPortablePlayer"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Копирование мобильного проигрывателя...".
	        /// </summary>
	        public static string CopyingPortablePlayer
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.CopyingPortablePlayer"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выберите место для сохранения документа в формате pdf".
	        /// </summary>
	        public static string SelectFilePath
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.SelectFilePath"); }
	        }
	
	        /// <summary>
	        /// Ресурс "В выбранном промежутке времени не найдены кадры".
	        /// </summary>
	        public static string NoFramesFoundError
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.NoFramesFoundError"); }
	        }
	
			/// <summary>
			/// This nested class adds its own name to the key path, so its keys start with
			/// "GUI.ArchiveExport.FileSigner.". Moving it out of ArchiveExport would require
			/// rewriting those keys.
			/// </summary>
			public static class FileSigner
			{
			
		        /// <summary>
		        /// Ресурс "Не найден сертификат по сертификату из настоек для создания ЭП".
		        /// </summary>
		        public static string CertificateNotFound
		        {
		            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.FileSigner.CertificateNotFound"); }
		        }
		
		        /// <summary>
		        /// Ресурс "При подписании файла "{0}" произошла ошибка: {1}".
		        /// </summary>
		        public static string FileSigningError
		        {
		            // The text carries two placeholders, so callers must pass it to a formatting
		            // call with two arguments, the file name as {0} and the error text as {1}.
		            // Passing fewer arguments makes the formatting call throw.
		            get { return LocalizationManager.Instance.Translate("GUI.ArchiveExport.FileSigner.FileSigningError"); }
		        }
		
	        }
		
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.VideoFrameViewer.". These texts are status
		/// captions shown in place of video frames.
		/// </summary>
		public static class VideoFrameViewer
		{
		
	        /// <summary>
	        /// Ресурс "Подключение ...".
	        /// </summary>
	        public static string Wait
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.VideoFrameViewer.Wait"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Нет сигнала ...".
	        /// </summary>
	        public static string NoData
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.VideoFrameViewer.NoData"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отсутствует соединение! Для подключения камеры выполните вход в систему.".
	        /// </summary>
	        public static string NoConnection
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.VideoFrameViewer.NoConnection"); }
	        }
	
	        /// <summary>
	        /// Ресурс "У Вас недостаточно прав для просмотра данного источника.".
	        /// </summary>
	        public static string NotAuthorized
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.VideoFrameViewer.NotAuthorized"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Нет видеоархива в указанное время!".
	        /// </summary>
	        public static string NoVideoArchive
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.VideoFrameViewer.NoVideoArchive"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Внимание! ...".
	        /// </summary>
	        public static string Attention
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.VideoFrameViewer.Attention"); }
	        }
	
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.Presets.". The properties are names of time-range
		/// presets only; the ranges themselves are not computed here.
		/// </summary>
		public static class Presets
		{
		
	        /// <summary>
	        /// Ресурс "Минута".
	        /// </summary>
	        public static string Minute
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Presets.Minute"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Час".
	        /// </summary>
	        public static string Hour
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Presets.Hour"); }
	        }
	
	        /// <summary>
	        /// Ресурс "День".
	        /// </summary>
	        public static string Day
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Presets.Day"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Неделя".
	        /// </summary>
	        public static string Week
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Presets.Week"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Месяц".
	        /// </summary>
	        public static string Month
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Presets.Month"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Сегодня".
	        /// </summary>
	        public static string Today
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Presets.Today"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Вчера".
	        /// </summary>
	        public static string Yesterday
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Presets.Yesterday"); }
	        }
	
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.Messenger.".
		/// </summary>
		public static class Messenger
		{
		
	        /// <summary>
	        /// Ресурс "Прикладывать текущий вид к сообщению".
	        /// </summary>
	        public static string AttachCurrentView
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.AttachCurrentView"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отправить".
	        /// </summary>
	        public static string SendNotification
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.SendNotification"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Редактирование сообщения".
	        /// </summary>
	        public static string WindowTitle
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.WindowTitle"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Сообщение".
	        /// </summary>
	        public static string ConfirmMessage
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.ConfirmMessage"); }
	        }
	
	        /// <summary>
	        /// Ресурс "От кого:".
	        /// </summary>
	        public static string MessageSender
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.MessageSender"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Открыть прикрепленный вид".
	        /// </summary>
	        public static string OpenAttachedView
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.OpenAttachedView"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Получатели:".
	        /// </summary>
	        public static string Receiver
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.Receiver"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Имя группы получателей сообщения".
	        /// </summary>
	        public static string GridTypeName
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.GridTypeName"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Сообщению не было подтверждено ни одним получателем".
	        /// </summary>
	        public static string MessageHasNotYetBeenConfirmed
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.MessageHasNotYetBeenConfirmed"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Это сообщение было подтверждено:".
	        /// </summary>
	        public static string MessageIsConfirmed
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.MessageIsConfirmed"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Это сообщение не было подтверждено:".
	        /// </summary>
	        public static string MessageIsUnconfirmed
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.MessageIsUnconfirmed"); }
	        }

	        /// <summary>
	        /// Ресурс "Список рассылки пользователям для сообщения не сформирован".
	        /// </summary>
	        public static string EmptyRecipientsList
            {
	            get { return LocalizationManager.Instance.Translate("GUI.Messenger.EmptyRecipientsList"); }
	        }
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.LanguageCheck.". These texts may be shown while
		/// the chosen language cannot be loaded, in which case the lookup may come from another
		/// language.
		/// </summary>
		public static class LanguageCheck
		{
		
	        /// <summary>
	        /// Ресурс "Язык интерфейса должен быть изменен. Приложение необходимо перезапустить для применения выбранного языка. Перезапустить приложение?".
	        /// </summary>
	        public static string LanguageMustBeChangedMessage
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.LanguageCheck.LanguageMustBeChangedMessage"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Текущий язык не поддерживается, приложение будет запущено на языке по умолчанию (Русский)".
	        /// </summary>
	        public static string LanguageNotSupportedMessage
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.LanguageCheck.LanguageNotSupportedMessage"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Файл локализации текущего языка не может быть загружен, приложение будет запущено на языке по умолчанию (Русский)".
	        /// </summary>
	        public static string LanguageFileCorruptedMessage
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.LanguageCheck.LanguageFileCorruptedMessage"); }
	        }
	
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.Videowall.". The grid labels below, such as
		/// "2x4", read through Translate like any other text, so their shown values come from the
		/// localization files.
		/// </summary>
		public static class Videowall
		{
		
	        /// <summary>
	        /// Ресурс "Показывать номера мониторов".
	        /// </summary>
	        public static string ShowMonitorsNumber
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.ShowMonitorsNumber"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Тип картинки".
	        /// </summary>
	        public static string GridType
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.GridType"); }
	        }
	
	        /// <summary>
	        /// Ресурс "2x4".
	        /// </summary>
	        public static string GridType2X4
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.GridType2X4"); }
	        }
	
	        /// <summary>
	        /// Ресурс "2x6".
	        /// </summary>
	        public static string GridType2X6
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.GridType2X6"); }
	        }
	
	        /// <summary>
	        /// Ресурс "3x6".
	        /// </summary>
	        public static string GridType3X6
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.GridType3X6"); }
	        }
	
	        /// <summary>
	        /// Ресурс "4x8".
	        /// </summary>
	        public static string GridType4X8
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.GridType4X8"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Перетаскивайте камеры в поле.".
	        /// </summary>
	        public static string DragInGrid
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.DragInGrid"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Дерево мониторов".
	        /// </summary>
	        public static string MonitorsTree
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.MonitorsTree"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Монитор".
	        /// </summary>
	        public static string Monitor
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.Monitor"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Конфигуратор".
	        /// </summary>
	        public static string Configurator
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.Configurator"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Пожалуйста выберите монитор".
	        /// </summary>
	        public static string SelectMonitor
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.SelectMonitor"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Синхронизация".
	        /// </summary>
	        public static string Synchronization
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.Synchronization"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Камеры".
	        /// </summary>
	        public static string Cameras
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.Cameras"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выбор камеры".
	        /// </summary>
	        public static string ChooseCamera
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.ChooseCamera"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Сетки".
	        /// </summary>
	        public static string Grids
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.Grids"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выбор сеток".
	        /// </summary>
	        public static string ChooseGrid
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.ChooseGrid"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Контроллер".
	        /// </summary>
	        public static string Controller
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.Controller"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Имя видеостены".
	        /// </summary>
	        public static string VideowallName
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.VideowallName"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Для конфигурирования монитора необходимо выбрать хотя 
	        /// бы одну камеру и одну сетку.".
	        /// </summary>
	        public static string ConfigureNotSupportCamerasControl
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.ConfigureNotSupportCamerasControl"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Монитор недоступен".
	        /// </summary>
	        public static string MonitorUnavailable
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.MonitorUnavailable"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Monitor unavailable".
	        /// </summary>
	        public static string MonitorUnavailableInfo
	        {
	            // MonitorUnavailable and MonitorUnavailableInfo use separate keys, so the two
	            // texts can differ in any language.
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.MonitorUnavailableInfo"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Монитор не выбран".
	        /// </summary>
	        public static string MonitorNotSelected
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.MonitorNotSelected"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Monitor not selected".
	        /// </summary>
	        public static string MonitorNotSelectedInfo
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.MonitorNotSelectedInfo"); }
	        }
	
	        /// <summary>
	        /// Ресурс "На локальном мониторе отсутствует возможность для конфигурирования.".
	        /// </summary>
	        public static string LocalMonitorNotSupportCamerasControl
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.LocalMonitorNotSupportCamerasControl"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Адрес".
	        /// </summary>
	        public static string MonitorAdress
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.MonitorAdress"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Номер монитора на видеостене".
	        /// </summary>
	        public static string MonitorNum
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.MonitorNum"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Местоположение монитора на видеостене".
	        /// </summary>
	        public static string MonitoVideowallPosition
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.MonitoVideowallPosition"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Пожалуйста, подождите...".
	        /// </summary>
	        public static string PleaseWait
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.PleaseWait"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Для конфигурирования монитора необходимо выбрать 
	        /// хотя бы одну камеру.".
	        /// </summary>
	        public static string ConfigureNotSupport
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.ConfigureNotSupport"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Размер холста".
	        /// </summary>
	        public static string ConfiguratorGridHeader
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.ConfiguratorGridHeader"); }
	        }

	        /// <summary>
	        /// Ресурс "Нет данных".
	        /// </summary>
	        public static string NoSelection
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.NoSelection"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Монитор мониторинга не поддерживает данный тип сеток. 
	        /// Для управления монитором мониторинга используйте сетки 
	        /// 2х4, 2х6, 3х6 или 4х8.".
	        /// </summary>
	        public static string AlarmMonitorNotSupported
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.AlarmMonitorNotSupported"); }
	        }

	        /// <summary>
	        /// Ресурс "Да".
	        /// </summary>
	        public static string Yes
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.Yes"); }
	        }

	        /// <summary>
	        /// Ресурс "Нет".
	        /// </summary>
	        public static string No
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Videowall.No"); }
	        }
            
            /// <summary>
            /// Ресурс "Загрузка информации о клиентах...".
            /// </summary>
            public static string LoadingClientsInfo
            {
                get { return LocalizationManager.Instance.Translate("GUI.Videowall.LoadingClientsInfo"); }
            }
            
            /// <summary>
            /// Ресурс "Определение мониторов и IP адресов...".
            /// </summary>
            public static string SearchMonitorsAndIp
            {
                get { return LocalizationManager.Instance.Translate("GUI.Videowall.SearchMonitorsAndIp"); }
            }
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.CrossCameraTracking.".
		/// </summary>
		public static class CrossCameraTracking
		{
		
	        /// <summary>
	        /// Ресурс "Подробное наблюдение за -".
	        /// </summary>
	        public static string PrepositionOf
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.PrepositionOf"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Детализация".
	        /// </summary>
	        public static string BrowseChosen
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.BrowseChosen"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Трек".
	        /// </summary>
	        public static string Trajectory
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.Trajectory"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Слайд-шоу".
	        /// </summary>
	        public static string SlideShow
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.SlideShow"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Видео".
	        /// </summary>
	        public static string Video
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.Video"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Предыдущие 2 мин.".
	        /// </summary>
	        public static string PreviousTwoMinutes
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.PreviousTwoMinutes"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Следующие 2 мин.".
	        /// </summary>
	        public static string NextTwoMinutes
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.NextTwoMinutes"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Предпросмотр".
	        /// </summary>
	        public static string Preview
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.Preview"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Редактор".
	        /// </summary>
	        public static string EditChosen
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.EditChosen"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Показать на планах".
	        /// </summary>
	        public static string BrowseOnThePlan
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.BrowseOnThePlan"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Сквозное наблюдение".
	        /// </summary>
	        public static string CrossCameraTrackingText
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.CrossCameraTrackingText"); }
	        }
	
	        /// <summary>
	        /// Ресурс "минут".
	        /// </summary>
	        public static string Minutes
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.Minutes"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Запустить экспорт видео-фрагментов".
	        /// </summary>
	        public static string StartVideoExport
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.StartVideoExport"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выполняется загрузка образцов". 
	        /// </summary>
	        public static string PatternsLoading
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.PatternsLoading"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Образцы не найдены".
	        /// </summary>
	        public static string PatternsNotFound
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.PatternsNotFound"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Фильтр видеокамер".
	        /// </summary>
	        public static string CameraFilter
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.CameraFilter"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Продолжить наблюдение".
	        /// </summary>
	        public static string StartTrackingForward
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.StartTrackingForward"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Назад наблюдение".
	        /// </summary>
	        public static string StartTrackingBack
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.StartTrackingBack"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отмена".
	        /// </summary>
	        public static string ChannelsFilterCancel
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.ChannelsFilterCancel"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Режим сквозного наблюдения";
	        /// </summary>
	        public static string ChannelsFilterTitle
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.ChannelsFilterTitle"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выберите на карте место, деталь, устройства при выполнении которых были сделаны отметки на архиве, интересующие Вас при сквозном наблюдении".
	        /// </summary>
	        public static string CrossCameraTrackingDescription
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.CrossCameraTrackingDescription"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Экспорт видео-фрагментов завершен".
	        /// </summary>
	        public static string VideoExportFinished
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.VideoExportFinished"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Видео экспорт".
	        /// </summary>
	        public static string VideoExport
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.VideoExport"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Произошла ошибка при запуске сквозного наблюдения.".
	        /// </summary>
	        public static string CrossCameraTrackingStartedError
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.CrossCameraTrackingStartedError"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Включить/выключить режим сквозного наблюдения".
	        /// </summary>
	        public static string CrossCameraTrackingToolTip
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.CrossCameraTrackingToolTip"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Перейти к видео на 2 минуты назад".
	        /// </summary>
	        public static string PreviousTwoMinutesToolTip
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.PreviousTwoMinutesToolTip"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Перейти к видео на 2 минуты вперед".
	        /// </summary>
	        public static string NextTwoMinutesToolTip
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.NextTwoMinutesToolTip"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Перейти на страницу детализации".
	        /// </summary>
	        public static string BrowseChosenToolTip
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.BrowseChosenToolTip"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Слайд-шоу.".
	        /// </summary>
	        public static string SlideShowToolTip
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.SlideShowToolTip"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Слайд-шоу. Слайды отсутствуют.".
	        /// </summary>
	        public static string SlideShowToolTipDisabled
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.SlideShowToolTipDisabled"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Перейти на страницу образцов.".
	        /// </summary>
	        public static string PatternsCountToolTip
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.PatternsCountToolTip"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Просмотр видео.".
	        /// </summary>
	        public static string VideoToolTip
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.VideoToolTip"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Просмотр видео. Видеофрагменты отсутствуют.".
	        /// </summary>
	        public static string VideoToolTipDisabled
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.VideoToolTipDisabled"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Начало наблюдения определено, выберите образцы".
	        /// </summary>
	        public static string HelpStartFound
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpStartFound"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Необходимо на архиве видеонаблюдения найти необходимый эпизод – событие, которого вам не хватает и щелкнуть на трек. Обычно требуется найти первое появления объекта в окне видеонаблюдения".
	        /// </summary>
	        public static string HelpStartNotFound
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpStartNotFound"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Необходимо на архиве видеонаблюдения выбрать точно определенное присутствующие образцы - объекты (например, выбрать лицо того объекта, который присутствовал в эпизоде видеонаблюдения, образ которого вы выбрали) и щелкнуть на трек".
	        /// </summary>
	        public static string HelpSelectPatterns
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpSelectPatterns"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Добавьте образцы… На архиве видеонаблюдения выберите образцы точно определенные и наиболее подходящие объекты по Вашему мнению интересующие Вас (легко определяется, как правило, лицо и его части, мимика, одежда или ее элементы) и щелкните на трек другой видеофрагмент".
	        /// </summary>
	        public static string HelpContinueSelectPatterns
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpContinueSelectPatterns"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Образцы не найдены".
	        /// </summary>
	        public static string HelpPatternsNotFound
	        {
	            // HelpPatternsNotFound and PatternsNotFound share a summary but read different
	            // keys.
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpPatternsNotFound"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Видео режим сквозного наблюдения".
	        /// </summary>
	        public static string HelpVideo
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpVideo"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Режим слайд-шоу просмотра скриншотов отмеченных кадров видеофрагментов".
	        /// </summary>
	        public static string HelpSlideShow
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpSlideShow"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Перейти к странице детализации и наглядного просмотра выбранных кадров видеофрагментов".
	        /// </summary>
	        public static string HelpBrowseChosen
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpBrowseChosen"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Видеомаршрут".
	        /// </summary>
	        public static string VideoTrajectory
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.VideoTrajectory"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отмечен конец архива видеонаблюдения, нажмите далее для дальнейшего просмотра видеотрека".
	        /// </summary>
	        public static string HelpEndOfArchiveReached
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpEndOfArchiveReached"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отмечен конец архива видеонаблюдения".
	        /// </summary>
	        public static string EndOfArchiveReached
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.EndOfArchiveReached"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Продолжить просмотр видеомаршрута".
	        /// </summary>
	        public static string ContinueVideoTrajectoryPlay
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.ContinueVideoTrajectoryPlay"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Повторить просмотр с начала видеомаршрута".
	        /// </summary>
	        public static string RepeatVideoTrajectoryPlay
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.RepeatVideoTrajectoryPlay"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Приостановить видеомаршрут".
	        /// </summary>
	        public static string PauseVideoTrajectoryPlay
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.PauseVideoTrajectoryPlay"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Вам необходимо выбрать кадры и таким образом определить режим сквозного видеонаблюдения. Для этого передвиньте указатель на маркер на шкале архива и укажите на экран (кликните мышкой) и определите кадр, который Вас заинтересовал, а в результате откроется видеокадр с конкретными выделенными объектами, образцами - укажите на них и получите информацию".
	        /// </summary>
	        public static string HelpVideoTrajectory
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpVideoTrajectory"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Вам необходимо выбрать кадры и таким образом определить режим сквозного видеонаблюдения. Для этого передвиньте указатель на маркер на шкале архива и укажите на экран (кликните мышкой) и определите кадр, который Вас заинтересовал, а в результате откроется видеокадр с конкретными выделенными объектами, образцами - укажите на них и получите информацию.
	        /// Завершить просмотр видеомаршрута?".
	        /// </summary>
	        public static string HelpVideoTrajectoryForClose
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.HelpVideoTrajectoryForClose"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Камера не привязана ни к одному из плана".
	        /// </summary>
	        public static string CameraNotBindedOnAnyPlan
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.CameraNotBindedOnAnyPlan"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Данный режим не поддерживается версией сервера. Для использования режима необходимо обновить сервер до версии 2.0.0.0 или выше".
	        /// </summary>
	        public static string CrossCameraTrackingIncompatibleServer
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.CrossCameraTrackingIncompatibleServer"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Сервер не соответствует версии".
	        /// </summary>
	        public static string ServerIncompatible
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.ServerIncompatible"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Следить за объектом".
	        /// </summary>
	        public static string RefineSearchButton
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.RefineSearchButton"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Включить/выключить режим уточнения поиска".
	        /// </summary>
	        public static string RefineButtonToolTip
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.RefineButtonToolTip"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выбранный объект".
	        /// </summary>
	        public static string SelectedObject
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.SelectedObject"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Показывать подсказки по режиму сквозного наблюдения".
	        /// </summary>
	        public static string ShowToolTipHelp
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.CrossCameraTracking.ShowToolTipHelp"); }
	        }
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.ArchiveMarksViewer.". ChannelsSearchDefaultText
		/// and CategorySearchDefaultText use separate keys even though their summaries match.
		/// </summary>
		public static class ArchiveMarksViewer
		{
		
	        /// <summary>
	        /// Ресурс "Отметки архива".
	        /// </summary>
	        public static string Title
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.Title"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Видеонаблюдение".
	        /// </summary>
	        public static string ChannelName
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.ChannelName"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отметка".
	        /// </summary>
	        public static string MarkName
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.MarkName"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Категория".
	        /// </summary>
	        public static string CategoryName
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.CategoryName"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Уровень приоритета".
	        /// </summary>
	        public static string PriorityName
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.PriorityName"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Дата".
	        /// </summary>
	        public static string MarkDate
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.MarkDate"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Время".
	        /// </summary>
	        public static string MarkTime
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.MarkTime"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Информация отметки".
	        /// </summary>
	        public static string MarkInfo
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.MarkInfo"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Дата и время".
	        /// </summary>
	        public static string MarkDateTime
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.MarkDateTime"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Камеры".
	        /// </summary>
	        public static string AdditionalSearchCameras
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.AdditionalSearchCameras"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Категории".
	        /// </summary>
	        public static string AdditionalSearchCategories
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.AdditionalSearchCategories"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выберите видеонаблюдения для поиска".
	        /// </summary>
	        public static string ChannelsTreeHeader
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.ChannelsTreeHeader"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выберите категории для поиска".
	        /// </summary>
	        public static string CategoryTreeHeader
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.CategoryTreeHeader"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выберите уровни для поиска".
	        /// </summary>
	        public static string PriorityTreeHeader
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.PriorityTreeHeader"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Выберите период для поиска".
	        /// </summary>
	        public static string TimeSelectorHeader
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.TimeSelectorHeader"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Фильтрация...".
	        /// </summary>
	        public static string ChannelsSearchDefaultText
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.ChannelsSearchDefaultText"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Фильтрация...".
	        /// </summary>
	        public static string CategorySearchDefaultText
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.CategorySearchDefaultText"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Применить".
	        /// </summary>
	        public static string ApplyFilterButton
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.ApplyFilterButton"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Отменить".
	        /// </summary>
	        public static string CancelFilterButton
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.CancelFilterButton"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Обратный порядок".
	        /// </summary>
	        public static string IsUseBackwardOrder
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.IsUseBackwardOrder"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Перейти к архиву".
	        /// </summary>
	        public static string GoToArchive
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.GoToArchive"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Нет предпросмотра".
	        /// </summary>
	        public static string NoArchiveMarkPreview
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksViewer.NoArchiveMarkPreview"); }
	        }
        }
		
		/// <summary>
		/// The keys in this class start with "GUI.Slides.".
		/// </summary>
		public static class Slides
		{
		
	        /// <summary>
	        /// Ресурс "На следующий слайд".
	        /// </summary>
	        public static string NextSlideButton
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Slides.NextSlideButton"); }
	        }
	
	        /// <summary>
	        /// Ресурс "На последний слайд".
	        /// </summary>
	        public static string LastSlideButton
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Slides.LastSlideButton"); }
	        }
	
	        /// <summary>
	        /// Ресурс "На первый слайд".
	        /// </summary>
	        public static string FirstSlideButton
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Slides.FirstSlideButton"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Включить/выключить режим слайд шоу".
	        /// </summary>
	        public static string DisableSlideShow
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Slides.DisableSlideShow"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Слайд - шоу".
	        /// </summary>
	        public static string SlideViewTitle
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Slides.SlideViewTitle"); }
	        }

	        /// <summary>
	        /// Ресурс "Отключен режим слайд шоу.".
	        /// </summary>
	        public static string DisableSlideDialogFirstMess
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Slides.DisableSlideDialogFirstMess"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Хотите включить режим слайд шоу?".
	        /// </summary>
	        public static string DisableSlideDialogFirstQuestion
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.Slides.DisableSlideDialogFirstQuestion"); }
	        }
        }
		
		public static partial class ContactsMessageControl
		{
		
	        /// <summary>
	        /// Ресурс "Необходимо получить консультацию".
	        /// </summary>
	        public static string NeedConsult
	        {
	            // ContactsMessageControl is declared partial, so other members may exist in other
	            // files. Its keys start with "GUI.ContactsMessageControl.".
	            get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.NeedConsult"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Позвонить".
	        /// </summary>
	        public static string Call
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.Call"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Телефон".
	        /// </summary>
	        public static string Phone
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.Phone"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Бесплатный телефон".
	        /// </summary>
	        public static string PhoneFree
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.PhoneFree"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Е-mail (рекламация):".
	        /// </summary>
	        public static string Racp
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.Racp"); }
	        }
	
	        /// <summary>
	        /// Ресурс "Большое спасибо за проявленный интерес, мы будем рады чем либо Вам помочь.
	        /// Однако, не хотелось бы, чтобы вы потратили свое драгоценное время и обследовали бы конфигурацию вашего компьютера, программ и возможностей программ просто так, поэтому мы перезапускаем программу в демонстрационном режиме, который позволит демонстрировать вам самую новую программу, только с очень низким качеством, для того вам не все будет понятно, но все будет выглядеть. Однако, делать эту программу за вас не позволим. Займитесь делами  :-).".
	        /// </summary>
	        public static string NoMoreHelp
	        {
	            get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.NoMoreHelp"); }
	        }

	        /// <summary>
	        /// Ресурс "Произошла ошибка при попытки заполнения веб-страницы.
	        /// Возможные причины: <br />
	        /// 1) Веб-страница недоступна. <br />
	        /// 2) Требуется перезапустить браузер или <br />
	        /// 3) Имеется ограничение на количество страниц, открываемых одновременно.".
	        /// </summary>
	        public static string OpenPage
            {
	            // The text contains <br /> markup, so it is meant to be shown in a control that
	            // renders HTML.
	            get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.OpenPage"); }
	        }
        }
    }
}
