using System;
using System.Linq;
using System.Threading;

namespace UpdaterCommon
{
    /// <summary>
    /// Не даёт запустить второй апдейтер с тем же первым параметром: именованный мьютекс
    /// захватывается при проверке и держится до конца процесса.
    /// </summary>
    public static class MutexHelper
    {
        private static Mutex _mutex;

        /// <summary>
        /// Пустое имя - проверка не нужна (режим nvr). Иначе бросает исключение, если апдейтер
        /// с этим именем уже запущен.
        /// </summary>
        public static void CheckMutex(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            // В имени мьютекса Windows не допускает '\'
            var mutexName = "PelsaTroUpdater_" + new string(name.Select(c => c == '\\' || c == '/' ? '_' : c).ToArray());
            bool createdNew;
            var mutex = new Mutex(true, mutexName, out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                throw new InvalidOperationException("Апдейтер уже запущен: " + name);
            }

            _mutex = mutex;
        }

        /// <summary>
        /// Мьютекс, захваченный в CheckMutex (null, если проверки не было).
        /// </summary>
        public static Mutex GetMutex()
        {
            return _mutex;
        }
    }
}
