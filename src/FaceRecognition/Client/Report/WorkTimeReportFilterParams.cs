namespace FaceRecognition.Client.Report
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using FaceRecognition.Settings;

    using GUISDK.Reports;

    /// <summary>
    /// Параметры, которые необходимо передать в ReportBuildingContext
    /// </summary>
    internal class WorkTimeReportFilterParams
    {
        public List<Guid> Groups;

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="WorkTimeReportFilterParams"/>.
        /// </summary>
        /// <param name="groups">Группы.</param>
        /// <param name="name">Имя.</param>
        /// <param name="workTimeZones"><see cref="WorkTimeZone"/>.</param>
        /// <param name="dateTimeBeginLocal">Начальное <see cref="DateTime"/>.</param>
        /// <param name="dateTimeEndLocal">Конечное <see cref="DateTime"/>.</param>
        public WorkTimeReportFilterParams(IEnumerable<Guid> groups, string name, IEnumerable<WorkTimeZone> workTimeZones, DateTime dateTimeBeginLocal, DateTime dateTimeEndLocal)
        {
            // The sequences are copied into lists once; null groups or zones throw here.
            this.Groups = groups.ToList();
            this.Name = name;
            this.WorkTimeZones = workTimeZones.ToList();
            this.DateTimeBeginLocal = dateTimeBeginLocal;
            this.DateTimeEndLocal = dateTimeEndLocal;
        }

        public string Name { get; }

        public List<WorkTimeZone> WorkTimeZones { get; set; }

        public DateTime DateTimeBeginLocal { get; }

        public DateTime DateTimeEndLocal { get; }
    }
}
