/*
 * Turns a route section's category text into a traffic event value. The category is upper-cased
 * and matched against a fixed set. For the "OTHER" category, the first cause code of the section's
 * first TEC entry picks a more specific event. Any unknown category or cause code gives Other.
 */
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    public static class SimpleCategoryToEnum
    {
        public static enumTrafficEvents GetEvent(Section section)
        {
            // Upper-casing makes the match ignore case, so "jam" and "Jam" both map to TrafficJam.
            var cat = section.simpleCategory.ToUpper();
            switch (cat)
            {
                case "JAM":
                    return enumTrafficEvents.TrafficJam;
                case "ROAD_WORK":
                    return enumTrafficEvents.RoadWork;
                case "ROAD_CLOSURE":
                    return enumTrafficEvents.RoadClosure;
                case "OTHER":
                    string CodeInfo;
                    // Any exception while reaching the cause code, such as an empty tec or causes
                    // list, returns Other instead of propagating.
                    try
                    {
                        //see: https://developer.here.com/documentation/traffic/3.0.0/dev_guide/topics/enums.html#ap-incidents-main-cause-codes
                        CodeInfo = section.tec[0].causes[0].mainCauseCode;
                    }
                    catch
                    {
                        return enumTrafficEvents.Other;
                    }
                   
                    switch (CodeInfo)
                    {
                        case "2":
                            return enumTrafficEvents.Accident;
                        case "4":
                            return enumTrafficEvents.NarrowLines; 
                        case "6":
                            return enumTrafficEvents.SlipperyRoad; 
                        case "7":
                            return enumTrafficEvents.Aquaplaning;
                        case "13":
                            return enumTrafficEvents.BrokenDownVehicles;
                        case "19":
                            return enumTrafficEvents.Precipitation;
                        default:
                            return enumTrafficEvents.Other;
                    }               
               
            }
            // Reached for any category not listed in the outer switch.
            return enumTrafficEvents.Other;
        }
    }
}
