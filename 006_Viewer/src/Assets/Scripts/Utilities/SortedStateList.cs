/*
 * A SortedList whose values, ordered by key P, are walked with a positional cursor, Index. Every
 * assignment to Index stores the previous value in _oldIndex, so GetPreceding can return the
 * element that was current before a jump. Out-of-range reads return default(T) instead of
 * throwing, except GetCurrent. Index and _oldIndex are positions, not keys, so inserting or
 * removing entries shifts which element they point to.
 */
using System.Collections.Generic;

namespace CalraTo.Utilities
{
    /// <summary>
    ///  Special Sorted list implementatio to suite state machine navigation.
    /// </summary>
    public class SortedStateList<P, T> : SortedList<P, T>, IStateList<T>
    {


        /// <summary>
        /// -1 means no earlier position has been recorded yet.
        /// </summary>
        protected int _oldIndex = -1;
        protected int index = 0;
        /// <summary>
        /// Index of current element
        /// </summary>
        public virtual int Index
        {
            get
            {
                return index;
            }

            set
            {
                // Recorded on every set, even when the value does not change. For example, moving
                // from 2 to 5 leaves _oldIndex at 2.
                _oldIndex = index;
                index = value;
            }
        }



        public T GetNext()
        {
            if (Index + 1 < Count)
            {
                return Values[Index + 1];
            }
            else
            {
                return default(T);
            }
        }

        public T GetPrevious()
        {
            if (Index - 1 >= 0)
            {
                return Values[Index - 1];
            }
            else
            {
                return default(T);
            }
        }

        public T GetLast()
        {
            if (Count > 0)
            {
                return Values[Values.Count - 1];
            }
            else
            {
                return default(T);
            }
        }

        public T GetCurrent()
        {
            // No bounds check. On an empty list Values[0] throws ArgumentOutOfRangeException.
            return Values[Index];
        }



        public bool HasNext()
        {
            if (Index + 1 < Count)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool HasPrevious()
        {
            if (Index - 1 < 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The parameter hides the index field, so this checks the argument, not the cursor.
        /// </summary>
        public bool Has(int index)
        {
            if (index < 0 || index >= Count)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public T Get(int i)
        {
            if (i < Count && i >= 0)
            {
                return Values[i];
            }
            else
            {
                return default(T);
            }
        }


        public void SetNext()
        {
            if (Index + 1 < Count)
            {
                Index++;
            }
        }

        public void SetPrevious()
        {
            if (Index - 1 >= 0)
            {
                Index--;
            }
        }

        /// <summary>
        /// An out-of-range i returns false and leaves both Index and _oldIndex unchanged.
        /// </summary>
        public bool Set(int i)
        {
            if (i < Count && i >= 0)
            {
                Index = i;
                return true;
            }
            else
            {
                return false;
            }

        }



        public bool IsLast()
        {
            // On an empty list Count - 1 is -1, so this returns false.
            if (Index == Count - 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetFirst()
        {
            // No Count check, and it updates _oldIndex like any other assignment.
            Index = 0;
        }

        public T GetPreceding()
        {
            // After a jump from 2 to 5 this returns element 2. With no valid old position it falls
            // back to the element just before the cursor.
            if (HasPreceeding())
            {
                return Values[_oldIndex];
            }

            return GetPrevious();
        }

        public bool HasPreceeding()
        {
            if (_oldIndex >= 0 && _oldIndex < Count)
            {
                return true;
            }
            return false;
        }
    }
}
