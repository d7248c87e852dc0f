/*
 * Declares a two-value enum with members LEFT and RIGHT.
 */
namespace Traffic_Assistant
{
    public enum SwipeAction
    {
        /// <summary>
        /// LEFT is 0 and RIGHT is 1, from default enum numbering.
        /// </summary>
        LEFT,
        RIGHT,
    }
}
