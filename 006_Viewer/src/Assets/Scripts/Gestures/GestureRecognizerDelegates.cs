/*
 * Callback signatures that pass the recognizer and the gesture it completed or recognized.
 */
namespace CalraTo.Gestures
{
    public delegate void OnGestureCompletedDel(GestureRecognizer sender, Gesture gesture);
    public delegate void OnGestureRecognizedDel(GestureRecognizer sender, Gesture gesture);
   
}
