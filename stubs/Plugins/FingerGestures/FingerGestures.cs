// Stand-in for the FingerGestures plug-in: the swipe directions its recognizers report.
public class FingerGestures
{
    [System.Flags]
    public enum SwipeDirection { Right = 1, Left = 2, Up = 4, Down = 8, Horizontal = Right | Left, Vertical = Up | Down, All = Horizontal | Vertical }
}
