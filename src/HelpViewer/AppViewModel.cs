using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using HelpViewer.Classes;
using HelpViewer.Controls;

namespace HelpViewer
{
    public class AppViewModel
    {
        public App MainApp
        {
            get
            {
                return Application.Current as App;
            }
        }

        public AppModel Model { get; private set; }

        #region Основные методы

        public AppViewModel()
        {
            try
            {
                Model = new AppModel();

                try
                {
                    // The receiver is started in every launch, before Start checks for a running
                    // copy.
                    RunParamReceiver();
                }
                catch
                {
                    Application.Current.Shutdown();
                }
            }
            catch
            {
            }
        }

        public void Start(StartupEventArgs startupArgs)
        {
            try
            {
                string paramString = ConvertArgsToParamString(startupArgs);

                // A later launch exits only if the pipe write went through. Otherwise it carries
                // on as the first instance.
                if (!IsFirstInstance)
                {
                    if (SendParamsToRunnedInstance(paramString))
                    {
                        MainApp.Shutdown();
                        return;
                    }
                }

                RunFirstInstance(paramString);
            }
            catch
            {
                Application.Current.Shutdown();
            }
        }

        public void Exit()
        {
            try
            {
                MainApp.Shutdown();
            }
            catch
            {
                Application.Current.Shutdown();
            }
        }

        #endregion

        #region Распознавание параметров, переданных в приложение при запуске

        /// <summary>
        /// Takes at most the first three arguments, each followed by a slash. Example: args a, b,
        /// c, d give "/a/b/c/". No args give "/".
        /// </summary>
        public static string ConvertArgsToParamString(StartupEventArgs e)
        {
            try
            {
                string result = "/";

                for (int i = 0; i < e.Args.Length && i < 3; i++)
                    result += e.Args[i] + "/";
                return result;
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion

        #region Обработка режима работы программы

        private bool IsFirstInstance
        {
            get
            {
                try
                {
                    // Counts processes with this process name, including the current one. Exactly
                    // one means no other copy is running. Any error counts as another copy being
                    // present.
                    return (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length == 1);
                }
                catch
                {
                    return false;
                }
            }
        }

        private bool SendParamsToRunnedInstance(string argString)
        {
            try
            {
                bool paramSended = false;
                // Another slash is prefixed. Example: "/a/b/" is sent as "//a/b/".
                string paramString = "/" + argString;

                try
                {
                    NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", AppPipeName, PipeDirection.Out);

                    if (!pipeClient.IsConnected)
                    {
                        // Waits at most one second for the running copy's listener.
                        pipeClient.Connect(1000);
                    }

                    if (pipeClient.IsConnected)
                    {
                        // UTF-16, matching the Encoding.Unicode reader in ParamReceiver.
                        byte[] b = Encoding.Unicode.GetBytes(paramString);

                        if (pipeClient.CanWrite)
                            pipeClient.Write(b, 0, b.Length);
                        // Reported as sent once connected. False means a timeout or an error.
                        paramSended = true;
                    }
                }
                catch
                {
                }
                return paramSended;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Основные методы обработки первого запущенного экземпляра программы

        /// <summary>
        /// Order: the splash is shown, other copies are closed, then help is loaded and a page is
        /// chosen. The main window replaces the splash only after that. An empty help set or no
        /// usable page ends the application.
        /// </summary>
        private void RunFirstInstance(string paramString)
        {
            try
            {
                SplashWindowView splashWindow = new SplashWindowView();
                splashWindow.Show();

                // Reached when no running copy accepted the parameters. Every other process with
                // the same name is killed.
                CloseOtherInstances();
                RunParamReceiver();

                Model.AllHelp = LoadAllHelpFromXml();

                if ((Model.AllHelp == null) || Model.AllHelp.IsEmpty)
                {
                    MainApp.Shutdown();
                    return;
                }

                if (!TrySetCurrentPageByParamString(paramString))
                {
                    MainApp.Shutdown();
                    return;
                }

                MainWindowView MainWindow = new MainWindowView();

                splashWindow.Close();
                MainWindow.ViewModel.ShowWindowOnCurrentPage();
            }
            catch
            {
                Application.Current.Shutdown();
            }
        }

        private void CloseOtherInstances()
        {
            try
            {
                if (!IsFirstInstance)
                {
                    // this code is reached only if the application is 'another instance'
                    try
                    {
                        Process CurrentProcess = Process.GetCurrentProcess();

                        foreach (Process P in Process.GetProcessesByName(CurrentProcess.ProcessName))
                        {
                            if (P.Id != CurrentProcess.Id)
                            {
                                P.Kill();
                                P.WaitForExit();
                            }
                        }
                    }
                    catch
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expects Help\Pages.xml beside the executable. Any missing folder, missing file, load
        /// error or empty result returns a new HelpPage().
        /// </summary>
        private HelpPage LoadAllHelpFromXml()
        {
            try
            {
                string currentAssemblyFilePath = Assembly.GetExecutingAssembly().Location;
                string currentDirectory = Path.GetDirectoryName(currentAssemblyFilePath);
                string helpRootPath = currentDirectory + "\\" + "Help";

                if (!Directory.Exists(helpRootPath))
                    return new HelpPage();

                string pagesXmlFilePath = helpRootPath + "\\" + "Pages.xml";

                if (!File.Exists(pagesXmlFilePath))
                    return new HelpPage();

                HelpPage allHelpPages = HelpPage.LoadFromXml(pagesXmlFilePath);

                if ((allHelpPages == null) || (allHelpPages.IsEmpty))
                    return new HelpPage();

                // Если для найденного раздела не существует соответствующей папки с файлами,
                // то раздел из XML-представления считается некорректным и удаляется.

                for (int i = allHelpPages.Children.Count - 1; i >= 0; i--)
                {
                    // Iterates backwards so RemoveAt does not shift entries not yet checked.
                    // Example folder: Help\ru\Main for culture ru and issue Main.
                    string subdirctoryPath = allHelpPages.Children[i].Culture + "\\" + allHelpPages.Children[i].Issue;

                    if (!Directory.Exists(helpRootPath + "\\" + subdirctoryPath))
                        allHelpPages.Children.RemoveAt(i);
                }

                if (allHelpPages.Children.Count == 0)
                    return new HelpPage();

                return allHelpPages;
            }
            catch
            {
                return new HelpPage();
            }
        }

        /// <summary>
        /// Returns false when no page can be chosen. At startup that closes the application; for
        /// forwarded parameters the current page stays. On success the thread culture is set to the
        /// chosen page's culture.
        /// </summary>
        public bool TrySetCurrentPageByParamString(string paramString)
        {
            try
            {
                HelpPage pageByParams = new HelpPage(paramString);

                // Если страница, открытая в данный момент, была найдена полностью, выполняем поиск новой страницы только если имя в параметрах также указано,
                // Если имя в параметрах не указано, то страницу переключать не нужно.

                if (!string.IsNullOrWhiteSpace(Model.CurrentPage.Name))
                {
                    // Once a named page is shown, parameters without a name change nothing.
                    if (string.IsNullOrWhiteSpace(pageByParams.Name))
                        return false;

                    HelpPage allHelpPage = Model.AllHelp.GetPageByParams(pageByParams);

                    if (allHelpPage.IsEmpty)
                        return false;

                    Model.CurrentPage = allHelpPage;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(allHelpPage.Culture);
                    return true;
                }

                // Проверяем, есть ли язык из параметра командной строки в списке языков.
                // Если нет, пытаемся заменить этот язык на язык в списке языка открытой страницы,
                // затем - на системный язык,
                // затем - на первый из списка языков описания.
                // Если ни одно из этих условий не выполняется (в частности, отсутствуют разделы описания),
                // завершаем работу приложения с отображением ошибки.

                pageByParams.Culture = GetCultureByCurrentPageAndSystemAndAllHelp(pageByParams.Culture);

                if (string.IsNullOrWhiteSpace(pageByParams.Culture))
                    return false;

                // Проверяем, есть ли раздел из параметра командной строки в списке разделов выбранного языка.
                // Если нет, пытаемся заменить этот раздел на раздел в списке разделов, соответствующих
                // языку открытой страницы,
                // затем - на первый из списка разделов.
                // Если ни одно из этих условий не выполняется, завершаем работу приложения с отображением ошибки.

                pageByParams.Issue = GetIssueByCultureAndCurrentPageAndAllHelp(pageByParams.Culture, pageByParams.Issue);

                if (string.IsNullOrWhiteSpace(pageByParams.Issue))
                    return false;

                // Если в параметрах указано имя вкладки, пытаемся найти его в разделе выбранного языка и выбранного раздела.
                // Если этот раздел не найден, а раздел открытой страницы имеет вкладку с именем, выбираем
                // первую страницу с данными языком и разделом (лучше, если бы выбиралась страница с именем в списке
                // языков после языка открытой страницы, но на данный момент решил пока не делать - могут возникнуть
                // сложности разного рода).
                // Такая логика обеспечивает то, что переключение между страницами возможно только при их одновременном
                // существовании, но не допускает внезапного перехода в другой раздел, если имя заранее указанного раздела
                // отсутствует.
                // При отсутствии имен вкладок иерархия уровней приложения соблюдается больше: между языками можно
                // переключать, только если раздел и имя вкладки не выбраны, а между разделами - только если имя вкладки
                // не выбрано.
                // Фактически, получается, что языки разделены на миры, между которыми можно переключаться в одно и то же
                // место иерархии, разделы внутри миров также разделены между собой, страницы в разделах могут различаться,
                // но по отношению к внешнему миру они совпадают.

                if (!string.IsNullOrWhiteSpace(pageByParams.Name))
                {
                    HelpPage allHelpPage = Model.AllHelp.GetPageByParams(pageByParams);

                    if (!allHelpPage.IsEmpty)
                    {
                        Model.CurrentPage = allHelpPage;
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(allHelpPage.Culture);
                        return true;
                    }

                    // A missing named page keeps a named current page. With no named current page,
                    // the search falls through to the first page of the culture and issue.
                    if (!string.IsNullOrWhiteSpace(Model.CurrentPage.Name))
                        return false;
                }

                // Вместо присваивания, если параметры указаны только для языка и раздела, необходимо найти
                // любую страницу из списка подходящих и только после этого проводить присваивание значения.
                // Иначе все сбрасывается на первую страницу разделов первого языка в списке

                List<HelpPage> newPages = Model.AllHelp.GetPagesForCultureIssueFromChildren(pageByParams.Culture, pageByParams.Issue);

                // A culture and issue with no pages counts as no match.
                if (newPages.Count == 0)
                    return false;

                Model.CurrentPage = newPages[0];
                Thread.CurrentThread.CurrentCulture = new CultureInfo(Model.CurrentPage.Culture);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Order: the given culture. If it is blank, the current page's culture is returned
        /// unchecked; if that is also blank, the thread culture is used. The culture is then
        /// matched exactly against the help cultures, then by two-letter language. Example: de-AT
        /// with help in de-DE and en-US gives de-DE. No match, or any unknown culture name, gives
        /// an empty string.
        /// </summary>
        private string GetCultureByCurrentPageAndSystemAndAllHelp(string culture)
        {
            try
            {
                string newCulture = culture;

                if (string.IsNullOrWhiteSpace(newCulture))
                {
                    if (!string.IsNullOrWhiteSpace(Model.CurrentPage.Culture))
                        return Model.CurrentPage.Culture;
                    else
                        newCulture = Thread.CurrentThread.CurrentCulture.Name;
                }

                CultureInfo cultureInfo = new CultureInfo(newCulture);

                List<string> cultures = Model.AllHelp.AllCultures;

                List<CultureInfo> cultureInfos = new List<CultureInfo>();

                foreach (string i in cultures)
                    cultureInfos.Add(new CultureInfo(i));

                // Находим сначала наиболее точное для данной культуры совпадение,
                // затем, если не нашли - совпадение по двухбуквенной группе ISO-кода языка.
                // Такое решение обосновано тем, что нейтральные языки (например, ru)
                // описывают общий тип содержимого сайта, но в нем не учитываются язык, страна и стандарты форматирования.

                foreach (CultureInfo i in cultureInfos)
                {
                    if (i.Equals(cultureInfo))
                    {
                        return i.Name;
                    }
                }

                // This loop runs only after the exact match failed, so an exact culture always
                // wins over a same-language one.
                foreach (CultureInfo i in cultureInfos)
                {
                    if (i.TwoLetterISOLanguageName.Equals(cultureInfo.TwoLetterISOLanguageName))
                    {
                        return i.Name;
                    }
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        private string GetIssueByCultureAndCurrentPageAndAllHelp(string culture, string issue)
        {
            try
            {
                string newIssue = issue;

                // A blank issue falls back to the current page's issue without checking that it
                // exists for this culture.
                if (string.IsNullOrWhiteSpace(newIssue))
                {
                    if (!string.IsNullOrWhiteSpace(Model.CurrentPage.Issue))
                        return Model.CurrentPage.Issue;
                }

                List<string> issues = Model.AllHelp.GetIssuesForCultureFromChildren(culture);

                if (issues.Contains(newIssue))
                    return newIssue;

                // Otherwise the first issue listed for the culture is used. An empty string means
                // the culture has no issues.
                if (issues.Count > 0)
                    return issues[0];
            }
            catch
            {
            }
            return string.Empty;
        }

        #endregion

        #region Работа с именованым каналом между экземплярами приложения

        private string AppPipeName
        {
            get
            {
                try
                {
                    // Sender and receiver derive the pipe name the same way, so both must come
                    // from an assembly with the same name.
                    return Assembly.GetExecutingAssembly().GetName().Name;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Each receiver thread serves one connection. ParamReceiver calls back here to start a
        /// fresh background thread with a new server.
        /// </summary>
        private void RunParamReceiver()
        {
            // Необходимо запускать новый поток после обработки первого. Иначе возникает ошибка доступа к файлу. Пока ошибка обработана только явным
            // присваиванием в поле потока, представляющего данный метод, в методе RunParamReceiver()

            try
            {
                _paramReceiverThread = null;
                _paramReceiverThread = new Thread(ParamReceiver);
                _paramReceiverThread.IsBackground = true;
                _paramReceiverThread.Start();
            }
            catch
            {
            }
        }

        private void ParamReceiver()
        {
            try
            {
                // The value 1 is the maximum number of server instances, so only one listener with
                // this name can exist at a time.
                NamedPipeServerStream pipeServer = new NamedPipeServerStream(AppPipeName, PipeDirection.In, 1, PipeTransmissionMode.Message);

                // Blocks this background thread until a client connects. IsBackground keeps the
                // wait from holding the process open.
                pipeServer.WaitForConnection();

                using (StreamReader reader = new StreamReader(pipeServer, Encoding.Unicode))
                {
                    StringBuilder sb = new StringBuilder();
                    string tempText;

                    // ReadToEnd returns only after the writing end of the pipe is closed. The loop
                    // stops on the first blank read.
                    while (!string.IsNullOrWhiteSpace(tempText = reader.ReadToEnd()))
                    {
                        sb.Append(tempText);
                    }

                    string paramString = sb.ToString();

                    // Runs on the receiver thread, not the UI thread.
                    PrepareReceivedParam(paramString);
                }
                // Listening restarts only after a completed read. An exception ends it.
                RunParamReceiver();
            }
            catch
            {
            }
        }
        
        private static Thread _paramReceiverThread;

        #endregion

        #region Обработка события получения параметров от запущенного экземпляра

        public event EventHandler ShowWindowOnCurrentPageEvent;

        public void PrepareReceivedParam(string paramString)
        {
            try
            {
                TrySetCurrentPageByParamString(paramString);
                // Raised whatever TrySetCurrentPageByParamString returned, so the window is
                // brought up even when the page did not change.
                ShowWindowOnCurrentPageEvent(null, EventArgs.Empty);
            }
            catch
            {
            }
        }

        #endregion
    }
}
