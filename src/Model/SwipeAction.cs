/*
 * Names the two horizontal swipe directions, left and right.
 */
namespace Traffic_Assistant.Model
{
    public enum SwipeAction
    {
        LEFT,
        RIGHT,
    }
}
