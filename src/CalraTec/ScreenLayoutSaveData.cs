namespace CalraTec {
    using System.Xml.Serialization;
    using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScreenLayoutInfo))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".ScreenLayout")]
    public partial class ScreenLayoutSaveData {
        private ScreenAspectRatio aspectRatioField;
        
        private bool aspectRatioFieldSpecified;
        
        private string nameField;
        
        private ScreenScaleMode scaleModeField;
        
        private bool scaleModeFieldSpecified;
        
        private bool showGridField;
        
        private bool showGridFieldSpecified;
        
        private bool showNameField;
        
        private bool showNameFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ScreenAspectRatio AspectRatio {
            get {
                return this.aspectRatioField;
            }
            set {
                this.aspectRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AspectRatioSpecified {
            get {
                return this.aspectRatioFieldSpecified;
            }
            set {
                this.aspectRatioFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public ScreenScaleMode ScaleMode {
            get {
                return this.scaleModeField;
            }
            set {
                this.scaleModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScaleModeSpecified {
            get {
                return this.scaleModeFieldSpecified;
            }
            set {
                this.scaleModeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool ShowGrid {
            get {
                return this.showGridField;
            }
            set {
                this.showGridField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowGridSpecified {
            get {
                return this.showGridFieldSpecified;
            }
            set {
                this.showGridFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool ShowName {
            get {
                return this.showNameField;
            }
            set {
                this.showNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowNameSpecified {
            get {
                return this.showNameFieldSpecified;
            }
            set {
                this.showNameFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".ScreenLayout")]
    public partial class ScreenLayoutInfo : ScreenLayoutSaveData {
        
        private string idField;
        
        private ScreenCellTreeInfo rootCellField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public ScreenCellTreeInfo RootCell {
            get {
                return this.rootCellField;
            }
            set {
                this.rootCellField = value;
            }
        }
    }
}
