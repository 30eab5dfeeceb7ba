namespace SyteLin.BeltaNo.DAL.Entities.Entity.Tag
{
    using System.CodeDom.Compiler;
    using CalraTec;
    using System.Diagnostics;
    using System.Runtime.Serialization;


    /// <summary>
    /// ResourceFilterTagsData 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ResourceFilterTagsData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities" +
        ".Entity.Tag")]
    public class ResourceFilterTagsData : FilterTagFullInfo
    {
        private System.Guid FilterTagIDField;

        private System.Guid ResourceIDField;

        [DataMemberAttribute()]
        public System.Guid FilterTagID
        {
            get
            {
                return this.FilterTagIDField;
            }
            set
            {
                this.FilterTagIDField = value;
            }
        }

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
    }
}
