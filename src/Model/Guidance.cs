using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Traffic_Assistant.Model
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2558.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class Guidance
    {

        private Instruction[] instructionsField;

        private InstructionGroup[] instructionGroupsField;

        [System.Xml.Serialization.XmlArrayItemAttribute("instruction", typeof(Instruction), IsNullable = false)]
        public Instruction[] instructions
        {
            get
            {
                return this.instructionsField;
            }
            set
            {
                this.instructionsField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("instructionGroup", typeof(InstructionGroup), IsNullable = false)]
        public InstructionGroup[] instructionGroups
        {
            get
            {
                return this.instructionGroupsField;
            }
            set
            {
                this.instructionGroupsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2558.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class Instruction
    {
        public List<int> Events { get; set; }

        public Instruction Clone()
        {
            Instruction copy = (Instruction)MemberwiseClone();
            copy.Events = new List<int>(Events);
            return copy;
        }

        private int routeOffsetInMetersField;

        private string travelTimeInSecondsField;

        private string instructionTypeField;

        private string streetField;

        private string countryCodeField;

        private string signpostTextField;

        private string junctionTypeField;

        private string turnAngleInDecimalDegreesField;

        private string possibleCombineWithNextField;

        private string drivingSideField;

        private string maneuverField;

        private TomTomPoint pointField;

        private roadNumber[] roadNumbersField;

        private InstructionMessage messageField;

        private InstructionCombinedMessage combinedMessageField;

        public int routeOffsetInMeters
        {
            get
            {
                return this.routeOffsetInMetersField;
            }
            set
            {
                this.routeOffsetInMetersField = value;
            }
        }

        public string travelTimeInSeconds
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

        public string instructionType
        {
            get
            {
                return this.instructionTypeField;
            }
            set
            {
                this.instructionTypeField = value;
            }
        }

        public string street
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

        public string countryCode
        {
            get
            {
                return this.countryCodeField;
            }
            set
            {
                this.countryCodeField = value;
            }
        }

        public string signpostText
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

        public string junctionType
        {
            get
            {
                return this.junctionTypeField;
            }
            set
            {
                this.junctionTypeField = value;
            }
        }

        public string turnAngleInDecimalDegrees
        {
            get
            {
                return this.turnAngleInDecimalDegreesField;
            }
            set
            {
                this.turnAngleInDecimalDegreesField = value;
            }
        }

        public string possibleCombineWithNext
        {
            get
            {
                return this.possibleCombineWithNextField;
            }
            set
            {
                this.possibleCombineWithNextField = value;
            }
        }

        public string drivingSide
        {
            get
            {
                return this.drivingSideField;
            }
            set
            {
                this.drivingSideField = value;
            }
        }

        public string maneuver
        {
            get
            {
                return this.maneuverField;
            }
            set
            {
                this.maneuverField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("point")]
        public TomTomPoint point
        {
            get
            {
                return this.pointField;
            }
            set
            {
                this.pointField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("roadNumber", typeof(roadNumber))]
        public roadNumber[] roadNumbers
        {
            get
            {
                return this.roadNumbersField;
            }
            set
            {
                this.roadNumbersField = value;
            }
        }

        public string roadDescription
        {
            get
            {
                if (string.IsNullOrEmpty(this.street))
                {
                    if (this.roadNumbers == null || this.roadNumbers.Length == 0)
                    {
                        return Android.App.Application.Context.Resources.GetString(Resource.String.unnamed_road);
                    }
                    return this.roadNumbers[0].Value;
                }
                if (this.roadNumbers == null || this.roadNumbers.Length == 0)
                {

                    return this.street;
                }
                return this.street + " (" + this.roadNumbers[0].Value + ")";

            }
        }

        [System.Xml.Serialization.XmlElementAttribute("message")]
        public InstructionMessage message
        {
            get
            {
                return this.messageField;
            }
            set
            {
                this.messageField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("combinedMessage")]
        public InstructionCombinedMessage combinedMessage
        {
            get
            {
                return this.combinedMessageField;
            }
            set
            {
                this.combinedMessageField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2558.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class InstructionGroup
    {

        private string groupLengthInMetersField;

        private GroupMessage[] groupMessageField;

        private string lastInstructionIndexField;

        private string firstInstructionIndexField;

        public string groupLengthInMeters
        {
            get
            {
                return this.groupLengthInMetersField;
            }
            set
            {
                this.groupLengthInMetersField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("groupMessage")]
        public GroupMessage[] groupMessage
        {
            get
            {
                return this.groupMessageField;
            }
            set
            {
                this.groupMessageField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string lastInstructionIndex
        {
            get
            {
                return this.lastInstructionIndexField;
            }
            set
            {
                this.lastInstructionIndexField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string firstInstructionIndex
        {
            get
            {
                return this.firstInstructionIndexField;
            }
            set
            {
                this.firstInstructionIndexField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2558.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class GroupMessage
    {

        private roadNumber[] roadNumberField;

        private signpostText[] signpostTextField;

        private street[] streetField;

        [System.Xml.Serialization.XmlElementAttribute("roadNumber", IsNullable = true)]
        public roadNumber[] roadNumber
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
        public signpostText[] signpostText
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

        [System.Xml.Serialization.XmlElementAttribute("street", IsNullable = true)]
        public street[] street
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.2558.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://api.tomtom.com/routing")]
    public partial class InstructionMessage
    {

        private string streetField;

        private string signpostTextField;

        private roadNumber roadNumberField;


        public string street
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

        public string signpostText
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
    }
}
