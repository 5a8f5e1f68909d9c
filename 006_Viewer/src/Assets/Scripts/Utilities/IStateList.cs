/*
 * Contract for a list with a movable Index. It reads the items around that index, tests whether
 * they exist, and moves it one step, to a given slot or to the first item.
 */
namespace CalraTo.Utilities
{
    internal interface IStateList<T>
    {
        int Index { get; set; }
        T GetNext();
        T GetPrevious();
        T GetLast();
        T GetCurrent();
        T GetPreceding();
        bool HasNext();
        bool HasPrevious();
        bool HasPreceeding();
        bool Has(int index);
        T Get(int i);
        void SetNext();
        void SetPrevious();
        bool Set(int i);
        bool IsLast();
        void SetFirst();
    }
}
