using System;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute("coordinate", IsNullable = false)]
public class point_impl : ObservableObject
{

    private float latitudeField;

    private float longitudeField;

    public float latitude
    {
        get
        {
            return this.latitudeField;
        }
        set
        {
            this.latitudeField = value;
            RaisePropertyChanged(nameof(latitude));
        }
    }

    public float longitude
    {
        get
        {
            return this.longitudeField;
        }
        set
        {
            this.longitudeField = value;
            RaisePropertyChanged(nameof(longitude));
        }
    }
}


[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://lbs.tomtom.com/services")]
[System.Xml.Serialization.XmlRootAttribute("coordinates", IsNullable = false)]
public class coordinates : ObservableObject
{
    private point_impl[] coordinateField;

    [System.Xml.Serialization.XmlElementAttribute("coordinate")]
    public point_impl[] coordinate
    {
        get
        {
            return this.coordinateField;
        }
        set
        {
            this.coordinateField = value;
            RaisePropertyChanged(nameof(coordinate));
        }
    }
}
