using System;
using System.Xml.Serialization;

namespace Traffic_Assistant.Model
{
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://api.tomtom.com/routing", IsNullable = false)]
    public class summary
    {

        private int lengthInMetersField;

        private int travelTimeInSecondsField;

        private int trafficDelayInSecondsField;

        private string departureTimeField;

        private string arrivalTimeField;

        private int noTrafficTravelTimeInSecondsField;

        private int historicTrafficTravelTimeInSecondsField;

        private int liveTrafficIncidentsTravelTimeInSecondsField;

        public int lengthInMeters
        {
            get
            {
                return this.lengthInMetersField;
            }
            set
            {
                this.lengthInMetersField = value;
            }
        }

        public int travelTimeInSeconds
        {
            get
            {
                return this.travelTimeInSecondsField;
            }
            set
            {
                this.travelTimeInSecondsField = value;
            }
        }

        public int trafficDelayInSeconds
        {
            get
            {
                return this.trafficDelayInSecondsField;
            }
            set
            {
                this.trafficDelayInSecondsField = value;
            }
        }

        public string departureTime
        {
            get
            {
                return this.departureTimeField;
            }
            set
            {
                this.departureTimeField = value;
            }
        }

        public string arrivalTime
        {
            get
            {
                return this.arrivalTimeField;
            }
            set
            {
                this.arrivalTimeField = value;
            }
        }

        public int noTrafficTravelTimeInSeconds
        {
            get
            {
                return this.noTrafficTravelTimeInSecondsField;
            }
            set
            {
                this.noTrafficTravelTimeInSecondsField = value;
            }
        }

        public int historicTrafficTravelTimeInSeconds
        {
            get
            {
                return this.historicTrafficTravelTimeInSecondsField;
            }
            set
            {
                this.historicTrafficTravelTimeInSecondsField = value;
            }
        }

        public int liveTrafficIncidentsTravelTimeInSeconds
        {
            get
            {
                return this.liveTrafficIncidentsTravelTimeInSecondsField;
            }
            set
            {
                this.liveTrafficIncidentsTravelTimeInSecondsField = value;
            }
        }
    }

    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://api.tomtom.com/routing", IsNullable = false)]
    public class calculateRouteResponse
    {

        private string copyrightField;

        private string privacyField;

        private Route[] routeField;

        private string formatVersionField;

        public string copyright
        {
            get
            {
                return this.copyrightField;
            }
            set
            {
                this.copyrightField = value;
            }
        }

        public string privacy
        {
            get
            {
                return this.privacyField;
            }
            set
            {
                this.privacyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("route")]
        public Route[] route
        {
            get
            {
                return this.routeField;
            }
            set
            {
                this.routeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string formatVersion
        {
            get
            {
                return this.formatVersionField;
            }
            set
            {
                this.formatVersionField = value;
            }
        }
    }

    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public class Route
    {

        private summary[] summaryField;

        private Leg[] legField;

        private Section[] sectionsField;

        private Guidance[] guidanceField;

        [System.Xml.Serialization.XmlElementAttribute("summary")]
        public summary[] summary
        {
            get
            {
                return this.summaryField;
            }
            set
            {
                this.summaryField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("leg")]
        public Leg[] leg
        {
            get
            {
                return this.legField;
            }
            set
            {
                this.legField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("section", typeof(Section), IsNullable = false)]
        public Section[] sections
        {
            get
            {
                return this.sectionsField;
            }
            set
            {
                this.sectionsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("guidance")]
        public Guidance[] guidance
        {
            get
            {
                return this.guidanceField;
            }
            set
            {
                this.guidanceField = value;
            }
        }
    }

    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public class Leg
    {

        private summary[] summaryField;

        private TomTomPoint[] pointsField;

        [System.Xml.Serialization.XmlElementAttribute("summary")]
        public summary[] summary
        {
            get
            {
                return this.summaryField;
            }
            set
            {
                this.summaryField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("point", typeof(TomTomPoint), IsNullable = false)]
        public TomTomPoint[] points
        {
            get
            {
                return this.pointsField;
            }
            set
            {
                this.pointsField = value;
            }
        }
    }

    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public class TomTomPoint
    {

        private float longitudeField;

        private float latitudeField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float longitude
        {
            get
            {
                return this.longitudeField;
            }
            set
            {
                this.longitudeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float latitude
        {
            get
            {
                return this.latitudeField;
            }
            set
            {
                this.latitudeField = value;
            }
        }
    }


}
