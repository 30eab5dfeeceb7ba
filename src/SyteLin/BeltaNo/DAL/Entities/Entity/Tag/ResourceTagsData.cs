namespace SyteLin.BeltaNo.DAL.Entities.Entity.Tag
{
    using System.CodeDom.Compiler;
    using CalraTec;
    using System.Diagnostics;
    using System.Runtime.Serialization;


    /// <summary>
    /// ResourceTagsData 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ResourceTagsData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.Tag")]
    public class ResourceTagsData : TagFullInfo
    {
        private System.Guid ResourceIDField;

        private System.Guid TagIDField;

        [DataMemberAttribute()]
        public System.Guid ResourceID
        {
            get
            {
                return this.ResourceIDField;
            }
            set
            {
                this.ResourceIDField = value;
            }
        }

        [DataMemberAttribute()]
        public System.Guid TagID
        {
            get
            {
                return this.TagIDField;
            }
            set
            {
                this.TagIDField = value;
            }
        }
    }
}
