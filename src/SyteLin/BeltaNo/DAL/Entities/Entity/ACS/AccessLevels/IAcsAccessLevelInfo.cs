using System;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees;

using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels
{
    /// <summary>
    /// Представляет упрощенный объект данных уровня доступа.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsAccessLevelSlimBase", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels"), KnownType(typeof(AcsAccessLevelSlimInfo)), KnownType(typeof(AcsAccessLevelSaveData)), KnownType(typeof(AcsAccessLevelSimpleInfo))]
    public class AcsAccessLevelSlimBase : IExtensibleDataObject
    {
        /// <summary>
        /// Объект расширения.
        /// </summary>
        private ExtensionDataObject extensionDataField;
        /// <summary>
        /// Имя уровня доступа.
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
    /// Представляет упрощенный объект данных уровня доступа.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsAccessLevelSimpleInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels")]
    public class AcsAccessLevelSimpleInfo : AcsAccessLevelSlimBase
    {
        /// <summary>
        /// Идентификатор уровня доступа.
        /// </summary>
        private Guid IdField;

        [DataMember]
        public Guid Id
        {
            get
            {
                return this.IdField;
            }
            set
            {
                this.IdField = value;
            }
        }
    }

    /// <summary>
    /// Представляет объект сохраненных данных уровня доступа.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsAccessLevelSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels"), KnownType(typeof(AcsAccessLevelSlimInfo))]
    public class AcsAccessLevelSaveData : AcsAccessLevelSlimBase
    {
        /// <summary>
        /// Описание уровня доступа.
        /// </summary>
        private string DescriptionField;

        [DataMember]
        public string Description
        {
            get
            {
                return this.DescriptionField;
            }
            set
            {
                this.DescriptionField = value;
            }
        }
    }

    /// <summary>
    /// Представляет упрощенный объект уровня доступа.
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "AcsAccessLevelSlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels")]
    public class AcsAccessLevelSlimInfo : AcsAccessLevelSaveData
    {
        private DateTime? EndDateField;

        private Guid IdField;

        private bool IsRemovedField;

        private bool? ReadRightDisabledField;

        [DataMember]
        public DateTime? EndDate
        {
            get
            {
                return this.EndDateField;
            }
            set
            {
                this.EndDateField = value;
            }
        }

        [DataMember]
        public Guid Id
        {
            get
            {
                return this.IdField;
            }
            set
            {
                this.IdField = value;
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
        public bool? ReadRightDisabled
        {
            get
            {
                return this.ReadRightDisabledField;
            }
            set
            {
                this.ReadRightDisabledField = value;
            }
        }
    }

    /// <summary>
    /// Представляет контейнер уровней доступа(для загрузки сжатой информации).
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"), DebuggerStepThrough, DataContract(Name = "LAccessLevelsData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels")]
    public class LAccessLevelsData : IExtensibleDataObject
    {
        private ExtensionDataObject extensionDataField;

        private AcsAccessLevelSlimInfo[] AccessLevelsSlimInfoField;

        private long CountField;

        private bool IsRootOwnerField;

        private bool UseParentAccessLevelField;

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
        public AcsAccessLevelSlimInfo[] AccessLevelsSlimInfo
        {
            get
            {
                return this.AccessLevelsSlimInfoField;
            }
            set
            {
                this.AccessLevelsSlimInfoField = value;
            }
        }

        [DataMember]
        public long Count
        {
            get
            {
                return this.CountField;
            }
            set
            {
                this.CountField = value;
            }
        }

        [DataMember]
        public bool IsRootOwner
        {
            get
            {
                return this.IsRootOwnerField;
            }
            set
            {
                this.IsRootOwnerField = value;
            }
        }

        [DataMember]
        public bool UseParentAccessLevel
        {
            get
            {
                return this.UseParentAccessLevelField;
            }
            set
            {
                this.UseParentAccessLevelField = value;
            }
        }
    }
}
