/*
 * Names the two gesture kinds, swipe and twist, as enum values.
 */
namespace CalraTo.Gestures
{
    public enum GestureTypes
    {
        SWIPE
        , TWIST
    }

}
