using System;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.Xml.Serialization.XmlRootAttribute("flowSegmentData", IsNullable = false)]
public class flowSegmentData : ObservableObject
{

    private string frcField;

    private int currentSpeedField;

    private int freeFlowSpeedField;

    private int currentTravelTimeField;

    private int freeFlowTravelTimeField;

    private float confidenceField;

    private point_impl[] coordinatesField;

    private string openlrField;

    private string versionField;

    public string frc
    {
        get
        {
            return this.frcField;
        }
        set
        {
            this.frcField = value;
            RaisePropertyChanged(nameof(frc));
        }
    }

    public int currentSpeed
    {
        get
        {
            return this.currentSpeedField;
        }
        set
        {
            this.currentSpeedField = value;
            RaisePropertyChanged(nameof(currentSpeed));
        }
    }

    public int freeFlowSpeed
    {
        get
        {
            return this.freeFlowSpeedField;
        }
        set
        {
            this.freeFlowSpeedField = value;
            RaisePropertyChanged(nameof(freeFlowSpeed));
        }
    }

    public int currentTravelTime
    {
        get
        {
            return this.currentTravelTimeField;
        }
        set
        {
            this.currentTravelTimeField = value;
            RaisePropertyChanged(nameof(currentTravelTime));
        }
    }

    public int freeFlowTravelTime
    {
        get
        {
            return this.freeFlowTravelTimeField;
        }
        set
        {
            this.freeFlowTravelTimeField = value;
            RaisePropertyChanged(nameof(freeFlowTravelTime));
        }
    }

    public float confidence
    {
        get
        {
            return this.confidenceField;
        }
        set
        {
            this.confidenceField = value;
            RaisePropertyChanged(nameof(confidence));
        }
    }

    [System.Xml.Serialization.XmlArrayItemAttribute("coordinate", IsNullable = false)]
    public point_impl[] coordinates
    {
        get
        {
            return this.coordinatesField;
        }
        set
        {
            this.coordinatesField = value;
            RaisePropertyChanged(nameof(coordinates));
            RaisePropertyChanged("distance");
        }
    }

    public string openlr
    {
        get
        {
            return this.openlrField;
        }
        set
        {
            this.openlrField = value;
            RaisePropertyChanged(nameof(openlr));
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string version
    {
        get
        {
            return this.versionField;
        }
        set
        {
            this.versionField = value;
            RaisePropertyChanged(nameof(version));
        }
    }
}
