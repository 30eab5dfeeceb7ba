using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace HelpViewer.Classes
{
    /// <summary>
    /// Страница описания или их группа. Корень (Help\Pages.xml) содержит разделы: язык и раздел описания, чьи файлы
    /// лежат в папке Help\язык\раздел; раздел содержит страницы, страница - вложенные страницы. Страница с именем
    /// выводит свой файл html.
    /// </summary>
    public class HelpPage
    {
        public string Culture { get; set; }

        public string Issue { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Файл html страницы относительно папки ее раздела
        /// </summary>
        public string File { get; set; }

        public List<HelpPage> Children { get; private set; }

        public HelpPage()
            : this(string.Empty, string.Empty, string.Empty, string.Empty)
        {
        }

        public HelpPage(string culture, string issue, string name, string file)
        {
            Culture = culture ?? string.Empty;
            Issue = issue ?? string.Empty;
            Name = name ?? string.Empty;
            File = file ?? string.Empty;
            Children = new List<HelpPage>();
        }

        /// <summary>
        /// Параметры программы в виде "/язык/раздел/имя/" (пустое место - параметр не указан); переданные запущенному
        /// экземпляру начинаются с еще одной косой черты.
        /// </summary>
        public HelpPage(string paramString)
            : this()
        {
            string[] parts = (paramString ?? string.Empty).TrimStart('/').Split('/');

            if (parts.Length > 0)
                Culture = parts[0].Trim();
            if (parts.Length > 1)
                Issue = parts[1].Trim();
            if (parts.Length > 2)
                Name = parts[2].Trim();
        }

        public bool IsEmpty
        {
            get
            {
                return Children.Count == 0 && string.IsNullOrWhiteSpace(Culture) && string.IsNullOrWhiteSpace(Issue)
                    && string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(File);
            }
        }

        /// <summary>
        /// Языки разделов, по порядку их описания
        /// </summary>
        public List<string> AllCultures
        {
            get { return Children.Select(i => i.Culture).Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().ToList(); }
        }

        public List<string> GetIssuesForCultureFromChildren(string culture)
        {
            return Children.Where(i => i.Culture == culture).Select(i => i.Issue).Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().ToList();
        }

        /// <summary>
        /// Страницы с именем в разделах данного языка и раздела, в порядке дерева
        /// </summary>
        public List<HelpPage> GetPagesForCultureIssueFromChildren(string culture, string issue)
        {
            return Children.Where(i => i.Culture == culture && i.Issue == issue).SelectMany(i => i.GetNamedPages()).ToList();
        }

        /// <summary>
        /// Страница с языком, разделом и именем из параметров; пустая страница, если такой нет
        /// </summary>
        public HelpPage GetPageByParams(HelpPage pageByParams)
        {
            return GetPagesForCultureIssueFromChildren(pageByParams.Culture, pageByParams.Issue).FirstOrDefault(i => i.Name == pageByParams.Name)
                ?? new HelpPage();
        }

        /// <summary>
        /// Эта страница, если у нее есть имя, и все вложенные страницы с именем
        /// </summary>
        public IEnumerable<HelpPage> GetNamedPages()
        {
            if (!string.IsNullOrWhiteSpace(Name))
                yield return this;
            foreach (HelpPage child in Children)
                foreach (HelpPage page in child.GetNamedPages())
                    yield return page;
        }

        /// <summary>
        /// Элемент Pages содержит элементы Page с атрибутами Culture, Issue, Name и File; вложенная страница берет
        /// язык и раздел у родительской, если они не указаны.
        /// </summary>
        public static HelpPage LoadFromXml(string xmlFilePath)
        {
            HelpPage root = new HelpPage();
            AddChildren(root, XDocument.Load(xmlFilePath).Root);
            return root;
        }

        private static void AddChildren(HelpPage parent, XElement element)
        {
            foreach (XElement item in element.Elements("Page"))
            {
                HelpPage page = new HelpPage((string)item.Attribute("Culture") ?? parent.Culture, (string)item.Attribute("Issue") ?? parent.Issue,
                    (string)item.Attribute("Name"), (string)item.Attribute("File"));
                parent.Children.Add(page);
                AddChildren(page, item);
            }
        }
    }
}
