using System;
using System.Xml.Serialization;

namespace Traffic_Assistant.Model
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://api.tomtom.com/routing", IsNullable = false)]
    public partial class NewDataSet
    {

        private object[] itemsField;

        [System.Xml.Serialization.XmlElementAttribute("calculateRouteResponse", typeof(calculateRouteResponse))]
        [System.Xml.Serialization.XmlElementAttribute("summary", typeof(summary))]
        public object[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }

    internal class routeData
    {
    }
}
