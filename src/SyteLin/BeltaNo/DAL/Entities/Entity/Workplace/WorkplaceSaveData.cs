using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace
{
    [DataContract(Name = "WorkplaceSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace")]
    [KnownType(typeof(WorkplaceInfo))]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThrough]
    public class WorkplaceSaveData : IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionData;
        private string m_comment;
        private FavoriteType m_favoriteType;
        private bool m_isCollapsed;
        private bool m_isEditFilterOn;
        private bool m_isMobile;
        private bool m_isRibbonCollapsed;
        private bool m_isSaveFilterOn;
        private bool m_isShowGroupCode;
        private string m_name;

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionData; }
            set { m_extensionData = value; }
        }

        [DataMember]
        public string Comment
        {
            get { return m_comment; }
            set { m_comment = value; }
        }
        
        [DataMember]
        public FavoriteType FavoriteType
        {
            get { return m_favoriteType; }
            set { m_favoriteType = value; }
        }
        
        [DataMember]
        public bool IsCollapsed
        {
            get { return m_isCollapsed; }
            set { m_isCollapsed = value; }
        }
        
        [DataMember]
        public bool IsEditFilterOn
        {
            get { return m_isEditFilterOn; }
            set { m_isEditFilterOn = value; }
        }
        
        [DataMember]
        public bool IsMobile
        {
            get { return m_isMobile; }
            set { m_isMobile = value; }
        }
        
        [DataMember]
        public bool IsRibbonCollapsed
        {
            get { return m_isRibbonCollapsed; }
            set { m_isRibbonCollapsed = value; }
        }
        
        [DataMember]
        public bool IsSaveFilterOn
        {
            get { return m_isSaveFilterOn; }
            set { m_isSaveFilterOn = value; }
        }
        
        [DataMember]
        public bool IsShowGroupCode
        {
            get { return m_isShowGroupCode; }
            set { m_isShowGroupCode = value; }
        }
        
        [DataMember]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
    }
}
