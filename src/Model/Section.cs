using System.Xml.Serialization;

namespace Traffic_Assistant.Model
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class Section
    {

        private int startPointIndexField;

        private int endPointIndexField;

        private string sectionTypeField;

        private string simpleCategoryField;

        private int effectiveSpeedInKmhField;

        private int delayInSecondsField;

        private int magnitudeOfDelayField;

        private Tec[] tecField;

        public int startPointIndex
        {
            get
            {
                return this.startPointIndexField;
            }
            set
            {
                this.startPointIndexField = value;
            }
        }

        public int endPointIndex
        {
            get
            {
                return this.endPointIndexField;
            }
            set
            {
                this.endPointIndexField = value;
            }
        }

        public string sectionType
        {
            get
            {
                return this.sectionTypeField;
            }
            set
            {
                this.sectionTypeField = value;
            }
        }

        public string simpleCategory
        {
            get
            {
                return this.simpleCategoryField;
            }
            set
            {
                this.simpleCategoryField = value;
            }
        }

        public int effectiveSpeedInKmh
        {
            get
            {
                return this.effectiveSpeedInKmhField;
            }
            set
            {
                this.effectiveSpeedInKmhField = value;
            }
        }

        public int delayInSeconds
        {
            get
            {
                return this.delayInSecondsField;
            }
            set
            {
                this.delayInSecondsField = value;
            }
        }
        public int magnitudeOfDelay
        {
            get
            {
                return this.magnitudeOfDelayField;
            }
            set
            {
                this.magnitudeOfDelayField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("tec")]
        public Tec[] tec
        {
            get
            {
                return this.tecField;
            }
            set
            {
                this.tecField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class Tec
    {

        private string effectCodeField;

        private Cause[] causesField;

        public string effectCode
        {
            get
            {
                return this.effectCodeField;
            }
            set
            {
                this.effectCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("cause", typeof(Cause), IsNullable = false)]
        public Cause[] causes
        {
            get
            {
                return this.causesField;
            }
            set
            {
                this.causesField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class Cause
    {

        private string mainCauseCodeField;

        private string subCauseCodeField;

        public string mainCauseCode
        {
            get
            {
                return this.mainCauseCodeField;
            }
            set
            {
                this.mainCauseCodeField = value;
            }
        }

        public string subCauseCode
        {
            get
            {
                return this.subCauseCodeField;
            }
            set
            {
                this.subCauseCodeField = value;
            }
        }
    }
}
