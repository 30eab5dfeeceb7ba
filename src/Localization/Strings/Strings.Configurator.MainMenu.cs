namespace Localization.Strings
{
    public static partial class Configurator
    {
        /// <summary>
        /// Texts for the configurator main menu and its dialogs. Several entries share one
        /// translation but keep separate keys, so they can diverge per language without code
        /// changes.
        /// </summary>
        public static class MainMenu
        {   /// <summary>
            /// Автоматика
            /// </summary>
            public static string Automation
            {
                // Every getter here runs a new lookup on each access. Callers that bind to the
                // value once will not update after a language change unless they read it again.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Automation"); }
            }        
            /// <summary>
            /// Не могу активировать
            /// </summary>
            public static string CannotSet
            {
                // This is the message shown when an action cannot be activated. The key text
                // differs from the summary wording, so look it up by key when editing
                // translations.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.CannotSet"); }
            }        
            /// <summary>
            /// Успех
            /// </summary>
            public static string Success
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Success"); }
            }        
            /// <summary>
            /// Добавление задачи
            /// </summary>
            public static string AddingTasks
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AddingTasks"); }
            }        
            /// <summary>
            /// " камер
            /// </summary>
            public static string Cameras
            {
                // This text has the same summary as CamerasInView, but the two keys are separate.
                // Changing one translation leaves the other as it was.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Cameras"); }
            }        
            /// <summary>
            /// " Количество
            /// </summary>
            public static string Count
            {
                // This is a standalone word, presumably combined with a number or with Cameras by
                // the caller. Word order is decided outside this accessor.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Count"); }
            }        
            /// <summary>
            /// Установка размеров
            /// </summary>
            public static string SizesSetter
            {
                // This has the same summary text as SetMinMaxSizes below. The keys differ, so both
                // entries must exist in every language.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.SizesSetter"); }
            }        
            /// <summary>
            /// Установка размеров
            /// </summary>
            public static string SetMinMaxSizes
            {
                // This is the second "sizes" entry, looked up separately from SizesSetter.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.SetMinMaxSizes"); }
            }        
            /// <summary>
            /// Установка зоны детекции
            /// </summary>
            public static string SetDetectionZone
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.SetDetectionZone"); }
            }        
            /// <summary>
            /// Есть несохраненные изменения
            /// </summary>
            public static string AnyUnsavedChanges
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AnyUnsavedChanges"); }
            }        
            /// <summary>
            /// Для всех камер одинаковый объект
            /// </summary>
            public static string ForAllCameras
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ForAllCameras"); }
            }        
            /// <summary>
            /// " Задачи
            /// </summary>
            public static string Tasks
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Tasks"); }
            }        
            /// <summary>
            /// " Сценарий
            /// </summary>
            public static string Scenario
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Scenario"); }
            }        
            /// <summary>
            /// Действий
            /// </summary>
            public static string ActionsCount
            {
                // This is a bare count label ("actions"). It is likely shown next to a number, so
                // the translation should read correctly after a count.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ActionsCount"); }
            }        
            /// <summary>
            /// " Добавить задачу
            /// </summary>
            public static string AddTask
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AddTask"); }
            }        
            /// <summary>
            /// " Очистить все задачи
            /// </summary>
            public static string ClearAllTasks
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ClearAllTasks"); }
            }        
            /// <summary>
            /// Условий
            /// </summary>
            public static string ConditionCount
            {
                // This pairs with ActionsCount as the conditions count label and follows the same
                // rule about being shown next to a number.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ConditionCount"); }
            }        
            /// <summary>
            /// Новая задача
            /// </summary>
            public static string NewTask
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.NewTask"); }
            }        
            /// <summary>
            /// * Ни одна из выбранных камер не содержит сценарий
            /// </summary>
            public static string CameraDoesntContainsScenario
            {
                // The summary text starts with "*" and the key says "Scenario" in the singular.
                // Keep the key spelling as it is.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.CameraDoesntContainsScenario"); }
            }        
            /// <summary>
            /// Список задач
            /// </summary>
            public static string TaskList
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.TaskList"); }
            }        
            /// <summary>
            /// * Ни одна из выбранных камер не содержит задачи
            /// </summary>
            public static string CamerasDoesntContainsTasks
            {
                // "CamerasDoesntContainsTasks" is the key spelling and must be kept exactly for
                // the lookup to match.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.CamerasDoesntContainsTasks"); }
            }        
            /// <summary>
            /// All camers was on
            /// </summary>
            public static string AllCamerasWasOn
            {
                // This is the only summary in English here. The displayed language still comes
                // from Translate, not from this comment.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AllCamerasWasOn"); }
            }        
            /// <summary>
            /// " Параметры подсчета
            /// </summary>
            public static string CountingParams
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.CountingParams"); }
            }        
            /// <summary>
            /// " Открыть настройки репликации видеопотока
            /// </summary>
            public static string OpenreplicationSettings
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.OpenreplicationSettings"); }
            }        
            /// <summary>
            /// Выбор камер для multicast
            /// </summary>
            public static string ChooseMulticastCameras
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ChooseMulticastCameras"); }
            }        
            /// <summary>
            /// " Просмотр настроек
            /// </summary>
            public static string ViewSettings
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ViewSettings"); }
            }        
            /// <summary>
            /// " Вид содержит
            /// </summary>
            public static string ViewContains
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ViewContains"); }
            }        
            /// <summary>
            /// " камер
            /// </summary>
            public static string CamerasInView
            {
                // This shares its wording with Cameras but has its own key for the view settings
                // dialog.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.CamerasInView"); }
            }        
            /// <summary>
            /// * Ни одна выбранная камера не содержит просмотров.\nПосле применения изображение с камер НЕ БУДЕТ показываться на вашем мониторе.\nВы уверены, что хотите применить выбранные параметры?
            /// </summary>
            public static string ZeroViews
            {
                // The summary text contains "\n" escapes. Line breaks in the shown text come from
                // the translation value, not from this code.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ZeroViews"); }
            }        
            /// <summary>
            /// " Автоматически менять просмотры
            /// </summary>
            public static string AutoChangeViews
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AutoChangeViews"); }
            }        
            /// <summary>
            /// " Секунд между переходами
            /// </summary>
            public static string AutoChangeInterval
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AutoChangeInterval"); }
            }        
            /// <summary>
            /// " Настройка автоматической смены просмотров
            /// </summary>
            public static string AutoChangeSettings
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AutoChangeSettings"); }
            }        
            /// <summary>
            /// * Ни одна выбранная камера не содержит просмотров. При отметке параметра "автоматическая смена просмотров" это не даст нужного результата.\nВы действительно хотите отметить "автоматическая смена просмотров при выбранных камерах без просмотров"?
            /// </summary>
            public static string ZeroViewsAndAutoChange
            {
                // This also relies on line breaks and embedded quotation marks inside the
                // translation value. The accessor passes the value through unchanged.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ZeroViewsAndAutoChange"); }
            }        
            /// <summary>
            /// " Очистить план
            /// </summary>
            public static string ClearPlan
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ClearPlan"); }
            }        
            /// <summary>
            /// " Добавить транзит
            /// </summary>
            public static string AddTransit
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AddTransit"); }
            }        
            /// <summary>
            /// Добавдь реле
            /// </summary>
            public static string AdddRele
            {
                // "AdddRele" with a triple d is the key spelling. Correcting the name without
                // correcting the key would not break the lookup, but changing the key string
                // would.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AdddRele"); }
            }        
            /// <summary>
            /// Добавдь датчик
            /// </summary>
            public static string AddDatchik
            {
                // "AddDatchik" is a key name that must match the translation table exactly.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AddDatchik"); }
            }        
            /// <summary>
            /// " Добавить камеру
            /// </summary>
            public static string AddCamera
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AddCamera"); }
            }        
            /// <summary>
            /// " Открыть план
            /// </summary>
            public static string OpenPlan
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.OpenPlan"); }
            }        
            /// <summary>
            /// " Редактирование плана
            /// </summary>
            public static string EditPlan
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.EditPlan"); }
            }        
            /// <summary>
            /// Разместить камеры на плане
            /// </summary>
            public static string SetCamerasOnPlan
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.SetCamerasOnPlan"); }
            }        
            /// <summary>
            /// " Дополнительно
            /// </summary>
            public static string Additional
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Additional"); }
            }        
            /// <summary>
            /// " Имя группы
            /// </summary>
            public static string GroupName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.GroupName"); }
            }        
            /// <summary>
            /// * В выбранной папке нет камер. Пожалуйста, выберите папку с установленными камерами и попробуйте копировать настройки еще раз
            /// </summary>
            public static string ZeroCamerasInFolder
            {
                // This is shown when a chosen folder has no cameras while copying settings. It is
                // kept separate from AboutCamerasInFolder.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.ZeroCamerasInFolder"); }
            }        
            /// <summary>
            /// " О камерах в папке
            /// </summary>
            public static string AboutCamerasInFolder
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.AboutCamerasInFolder"); }
            }        
            /// <summary>
            /// Stop test camera
            /// </summary>
            public static string StopTestCamera
            {
                // This and TestCamera are the pair of toggle labels for a camera test. The two
                // keys must both exist.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.StopTestCamera"); }
            }        
            /// <summary>
            /// Test camera
            /// </summary>
            public static string TestCamera
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.TestCamera"); }
            }        
            /// <summary>
            /// " Установить зоны и размеры
            /// </summary>
            public static string SetZonesAndSizes
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.SetZonesAndSizes"); }
            }        
            /// <summary>
            /// " Открыть настройки датчиков и реле
            /// </summary>
            public static string OpenIoSettings
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.OpenIoSettings"); }
            }        
            /// <summary>
            /// " Открыть настройки камер
            /// </summary>
            public static string OpenCameraSettings
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.OpenCameraSettings"); }
            }        
            /// <summary>
            /// Установить календарь (график работы)
            /// </summary>
            public static string SetSchedule
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.SetSchedule"); }
            }        
            /// <summary>
            /// " Открыть перспективу
            /// </summary>
            public static string OpenPerspective
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.OpenPerspective"); }
            }        
            /// <summary>
            /// " Интеграции
            /// </summary>
            public static string Integrations
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Integrations"); }
            }        
            /// <summary>
            /// " Тест
            /// </summary>
            public static string Test
            {
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.Test"); }
            }        
            /// <summary>
            /// " (!)Обратите внимание, что камера будет отображаться на всех рабочих местах, даже если вы ее не назначили в мониторинг
            /// </summary>
            public static string MulticastWarning
            {
                // This is a warning text for multicast. Only the lookup happens here; when the
                // warning is shown is decided elsewhere.
                get { return LocalizationManager.Instance.Translate("Configurator.MainMenu.MulticastWarning"); }
            }
        }
    }
}
