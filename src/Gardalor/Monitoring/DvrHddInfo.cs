using System;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Информация о диске регистратора.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class DvrHddInfo
    {
        /// <summary>
        /// Номер диска в РАИДе.
        /// </summary>
        public int NmbDvrHardDisk
        {
            get
            {
                return this.nmbDvrHardDisk;
            }

            set
            {
                this.nmbDvrHardDisk = value;
            }
        }

        /// <summary>
        /// Информация о диске.
        /// </summary>
        public string InfoDvrHardDisk
        {
            get
            {
                return this.infoDvrHardDisk;
            }

            set
            {
                this.infoDvrHardDisk = value;
            }
        }

        /// <summary>
        /// Состояние диска.
        /// </summary>
        public int StatusDvrHardDisk
        {
            get
            {
                return this.statusDvrHardDisk;
            }

            set
            {
                this.statusDvrHardDisk = value;
            }
        }

        private int nmbDvrHardDisk;
        private string infoDvrHardDisk;
        private int statusDvrHardDisk;

        /// <summary>
        /// Создает новый экземпляр DvrHddInfo.
        /// </summary>
        public DvrHddInfo()
        {
        }
    }
}
