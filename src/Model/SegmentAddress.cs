/*
 * Observable address for a route segment. Setting any part raises a change for that part and for
 * AddressString, and Thoroughfare and RoadNumber also notify RoadDescription. AddressString joins
 * the non-empty parts with commas; RoadDescription picks thoroughfare, road number or locality
 * depending on which are set. EditBoxAddress holds separate text that Waypoint compares with
 * AddressString.
 */
using System.Linq;

namespace Traffic_Assistant.Model
{
    public class SegmentAddress : GalaSoft.MvvmLight.ObservableObject
    {
        private string street;
        private string number;
        private string locality;
        private string subLocality;
        private string thoroughfare;
        private string postalCode;
        private string roadNumber;
        private string editBoxAddress;
        /// <summary>
        /// Joins in a fixed order: street, number, sub-locality, locality, thoroughfare, postal
        /// code, with no space after each comma. Example: Street "Main", Number "5", Locality
        /// "Town", the rest null gives "Main,5,Town".
        /// </summary>
        public string AddressString
        {
            get
            {
                var array = new[] { Street, Number, SubLocality, Locality, Thoroughfare, PostalCode };

                // Null and empty parts are skipped, so no empty fields sit between commas; if all
                // are empty the result is an empty string.
                return string.Join(",", array.Where(x => !string.IsNullOrEmpty(x)));
            }
        }
        /// <summary>
        /// With thoroughfare "Ring Rd" and road number "A1" this gives "Ring Rd (A1)"; with only
        /// one set it returns that one; with neither it falls back to locality, which may itself be
        /// null.
        /// </summary>
        public string RoadDescription
        {
            get
            {
                {
                    if (string.IsNullOrEmpty(thoroughfare))
                    {
                        if (string.IsNullOrEmpty(roadNumber))
                        {
                            return locality;
                        }
                        else
                        {
                            return this.roadNumber;
                        }
                    }
                    if (string.IsNullOrEmpty(this.roadNumber))
                    {
                        return thoroughfare;
                    }
                    return this.thoroughfare + " (" + this.roadNumber + ")";
                }
            }
        }
        /// <summary>
        /// Each address-part setter also notifies AddressString, since that value is rebuilt from
        /// the parts on every read.
        /// </summary>
        public string Street
        {
            get { return street; }
            set
            {
                street = value;
                RaisePropertyChanged("Street");
                RaisePropertyChanged("AddressString");
            }
        }
        public string Number
        {
            get { return number; }
            set
            {
                number = value;
                RaisePropertyChanged("Number");
                RaisePropertyChanged("AddressString");
            }
        }
        public string Locality
        {
            get { return locality; }
            set
            {
                locality = value;
                RaisePropertyChanged("Locality");
                RaisePropertyChanged("AddressString");
            }
        }
        public string SubLocality
        {
            get { return subLocality; }
            set
            {
                subLocality = value;
                RaisePropertyChanged("SubLocality");
                RaisePropertyChanged("AddressString");
            }
        }
        /// <summary>
        /// Thoroughfare also feeds RoadDescription, so that is notified too.
        /// </summary>
        public string Thoroughfare
        {
            get { return thoroughfare; }
            set
            {
                thoroughfare = value;
                RaisePropertyChanged("Thoroughfare");
                RaisePropertyChanged("AddressString");
                RaisePropertyChanged("RoadDescription");
            }
        }
        public string PostalCode
        {
            get { return postalCode; }
            set
            {
                postalCode = value;
                RaisePropertyChanged("PostalCode");
                RaisePropertyChanged("AddressString");
            }
        }
        public string RoadNumber
        {
            get { return roadNumber; }
            set
            {
                roadNumber = value;
                RaisePropertyChanged("RoadNumber");
                RaisePropertyChanged("AddressString");
                RaisePropertyChanged("RoadDescription");
            }
        }
        /// <summary>
        /// Not part of AddressString; Waypoint.Changed compares this text with it.
        /// </summary>
        public string EditBoxAddress
        {
            get { return editBoxAddress; }
            set
            {
                editBoxAddress = value;
                RaisePropertyChanged("EditBoxAddress");
            }
        }
    }
}
