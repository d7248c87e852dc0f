namespace Traffic_Assistant.Model.GeocodingResponse
{
    public class viewport
    {
        [System.Xml.Serialization.XmlElementAttribute("southwest")]
        public viewportsouthwest viewportsouthwest { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("northeast")]
        public viewportnortheast viewportnortheast { get; set; }
    }

    public class viewportnortheast
    {
        [System.Xml.Serialization.XmlElementAttribute("lat")]
        public viewportnortheastlat viewportnortheastlat { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("lng")]
        public viewportnortheastlng viewportnortheastlng { get; set; }
    }

    public class viewportnortheastlat
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value { get; set; }
    }

    public class viewportnortheastlng
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value { get; set; }
    }

    public class viewportsouthwest
    {
        [System.Xml.Serialization.XmlElementAttribute("lat")]
        public viewportsouthwestlat viewportsouthwestlat { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("lng")]
        public viewportsouthwestlng viewportsouthwestlng { get; set; }
    }

    public class viewportsouthwestlat
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value { get; set; }
    }

    public class viewportsouthwestlng
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value { get; set; }
    }
}
