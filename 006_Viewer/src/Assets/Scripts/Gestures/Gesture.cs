/*
 * Plain data describing one gesture: its kind, movement delta and speed.
 */
namespace CalraTo.Gestures
{
    public class Gesture
    {
        public GestureTypes Type { get; set; }
        public float GestureDelta { get; set; }
        public float Speed { get; set; }
    }
}
