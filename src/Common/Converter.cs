/*
 * Converts distances between miles and kilometres with fixed factors, e.g. 10 miles gives 16.09344
 * km.
 */
namespace Traffic_Assistant
{
    public static class ConvertDistance
    {
        public static double ConvertMilesToKilometers(double miles)
        {
            return miles * 1.609344;
        }

        public static double ConvertKilometersToMiles(double kilometers)
        {
            return kilometers * 0.621371192;
        }

    }
}
