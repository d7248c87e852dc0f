using System;
using System.Xml.Serialization;

namespace Traffic_Assistant.Model
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2558.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class InstructionCombinedMessage
    {

        private street streetField;

        private roadNumber roadNumberField;

        private signpostText signpostTextField;

        [System.Xml.Serialization.XmlElementAttribute("street", IsNullable = true)]
        public street street
        {
            get
            {
                return this.streetField;
            }
            set
            {
                this.streetField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("roadNumber", IsNullable = true)]
        public roadNumber roadNumber
        {
            get
            {
                return this.roadNumberField;
            }
            set
            {
                this.roadNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("signpostText", IsNullable = true)]
        public signpostText signpostText
        {
            get
            {
                return this.signpostTextField;
            }
            set
            {
                this.signpostTextField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2558.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://api.tomtom.com/routing", IsNullable = true)]
    public partial class roadNumber
    {

        private string valueField;

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
