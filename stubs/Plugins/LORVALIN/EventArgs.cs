// Stand-in for the LORVALIN library's generic event arguments (LORVALIN.Unity.EventArgs<T>): one value.
namespace LORVALIN.Unity
{
    public class EventArgs<T> : System.EventArgs
    {
        public T Value { get; }

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
