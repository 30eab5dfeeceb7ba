using System;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CalraTec;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees
{
    /// <summary>
    /// Представляет данные группы сотрудников.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsEmployeeGroup", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees"), KnownType(typeof(AcsEmployeeGroupReactionInfo)), KnownType(typeof(AcsEmployeeGroupReportInfo))]
    public class AcsEmployeeGroup : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        /// <summary>
        /// Комментарий.
        /// </summary>
        private string CommentField;

        /// <summary>
        /// Дата и время создания.
        /// </summary>
        private DateTime CreationDateTimeField;

        /// <summary>
        /// Группы.
        /// </summary>
        private AcsEmployeeGroup[] EmployeeGroupsField;

        /// <summary>
        /// Имя в избранном.
        /// </summary>
        private string FavoriteNameField;

        /// <summary>
        /// Путь в избранном.
        /// </summary>
        private string FavoritePathField;

        /// <summary>
        /// Код группы.
        /// </summary>
        private string GroupCodeField;

        /// <summary>
        /// Тип группы.
        /// </summary>
        private EmployeeGroupType GroupTypeField;

        /// <summary>
        /// Идентификатор.
        /// </summary>
        private Guid IDField;

        /// <summary>
        /// Признак гостевой группы.
        /// </summary>
        private bool IsGuestGroupField;

        /// <summary>
        /// Признак удаления сотрудника.
        /// </summary>
        private bool IsRemovedField;

        /// <summary>
        /// Дата и время модификации.
        /// </summary>
        private DateTime ModificationDateTimeField;

        /// <summary>
        /// Имя.
        /// </summary>
        private string NameField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        public string Comment
        {
            get
            {
                return this.CommentField;
            }
            set
            {
                this.CommentField = value;
            }
        }

        [DataMember]
        public DateTime CreationDateTime
        {
            get
            {
                return this.CreationDateTimeField;
            }
            set
            {
                this.CreationDateTimeField = value;
            }
        }

        [DataMember]
        public AcsEmployeeGroup[] EmployeeGroups
        {
            get
            {
                return this.EmployeeGroupsField;
            }
            set
            {
                this.EmployeeGroupsField = value;
            }
        }

        [DataMember]
        public string FavoriteName
        {
            get
            {
                return this.FavoriteNameField;
            }
            set
            {
                this.FavoriteNameField = value;
            }
        }

        [DataMember]
        public string FavoritePath
        {
            get
            {
                return this.FavoritePathField;
            }
            set
            {
                this.FavoritePathField = value;
            }
        }

        [DataMember]
        public string GroupCode
        {
            get
            {
                return this.GroupCodeField;
            }
            set
            {
                this.GroupCodeField = value;
            }
        }

        [DataMember]
        public EmployeeGroupType GroupType
        {
            get
            {
                return this.GroupTypeField;
            }
            set
            {
                this.GroupTypeField = value;
            }
        }

        [DataMember]
        public Guid ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }

        [DataMember]
        public bool IsGuestGroup
        {
            get
            {
                return this.IsGuestGroupField;
            }
            set
            {
                this.IsGuestGroupField = value;
            }
        }

        [DataMember]
        public bool IsRemoved
        {
            get
            {
                return this.IsRemovedField;
            }
            set
            {
                this.IsRemovedField = value;
            }
        }

        [DataMember]
        public DateTime ModificationDateTime
        {
            get
            {
                return this.ModificationDateTimeField;
            }
            set
            {
                this.ModificationDateTimeField = value;
            }
        }

        [DataMember]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                this.NameField = value;
            }
        }
    }

    /// <summary>
    /// Представляет данные реакции на группу сотрудников.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsEmployeeGroupReactionInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees")]
    public class AcsEmployeeGroupReactionInfo : AcsEmployeeGroup
    {
        private AcsEmployeeGroupReactionInfo[] EmployeeGroups1Field;

        /// <summary>
        /// Сотрудники из групп.
        /// </summary>
        private Guid[] EmployeesFromGroupsGuidsField;

        /// <summary>
        /// Выбранные сотрудники.
        /// </summary>
        private Guid[] SelectedEmployeesGuidsField;

        [DataMember]
        public AcsEmployeeGroupReactionInfo[] EmployeeGroups1
        {
            get
            {
                return this.EmployeeGroups1Field;
            }
            set
            {
                this.EmployeeGroups1Field = value;
            }
        }

        [DataMember]
        public Guid[] EmployeesFromGroupsGuids
        {
            get
            {
                return this.EmployeesFromGroupsGuidsField;
            }
            set
            {
                this.EmployeesFromGroupsGuidsField = value;
            }
        }

        [DataMember]
        public Guid[] SelectedEmployeesGuids
        {
            get
            {
                return this.SelectedEmployeesGuidsField;
            }
            set
            {
                this.SelectedEmployeesGuidsField = value;
            }
        }
    }

    /// <summary>
    /// Представляет данные отчета.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsEmployeeGroupReportInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees")]
    public class AcsEmployeeGroupReportInfo : AcsEmployeeGroup
    {
        private AcsEmployeeGroupReportInfo[] EmployeeGroups2Field;

        /// <summary>
        /// Сотрудники из групп.
        /// </summary>
        private Guid[] EmployeesFromGroupsGuidsField;

        /// <summary>
        /// Выбранные сотрудники.
        /// </summary>
        private Guid[] SelectedEmployeesGuidsField;

        [DataMember]
        public AcsEmployeeGroupReportInfo[] EmployeeGroups2
        {
            get
            {
                return this.EmployeeGroups2Field;
            }
            set
            {
                this.EmployeeGroups2Field = value;
            }
        }

        [DataMember]
        public Guid[] EmployeesFromGroupsGuids
        {
            get
            {
                return this.EmployeesFromGroupsGuidsField;
            }
            set
            {
                this.EmployeesFromGroupsGuidsField = value;
            }
        }

        [DataMember]
        public Guid[] SelectedEmployeesGuids
        {
            get
            {
                return this.SelectedEmployeesGuidsField;
            }
            set
            {
                this.SelectedEmployeesGuidsField = value;
            }
        }
    }
}
