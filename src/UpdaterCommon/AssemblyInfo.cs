using System.Reflection;

namespace UpdaterCommon
{
    /// <summary>
    /// Сведения о сборке с кодом апдейтера (она лежит рядом с исполняемым файлом и копируется вместе с ним).
    /// </summary>
    public static class AssemblyInfo
    {
        public static string AssemblyPath
        {
            get { return typeof(AssemblyInfo).Assembly.Location; }
        }
    }
}
