using System.Windows.Forms;
using PelsaTro.Utils;
using UpdaterCommon;

namespace PelsaTro.CentralServerUpdate
{
    /// <summary>
    /// Интерфейс для убийцы процессов и перезагрузки машин
    /// </summary>
    public interface IAppKiller
    {
        /// <summary>
        /// Количество секунд для убийства всех запущенных "опасных" процессов
        /// </summary>
        int SecondsForKillingProcesses { get; set; }

        /// <summary>
        /// Убивает все запущенные "опасные" процессы
        /// </summary>
        /// <returns>True - всех уничтожили</returns>
        bool KillAll();

        /// <summary>
        /// Перезагружаем машину
        /// </summary>
        void RebootMachine(string cmdArgs);
    }
}
