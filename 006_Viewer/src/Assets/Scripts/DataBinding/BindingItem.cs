/*
 * Holds one keyed value and raises ValueChanged with the key and the new value. The CalraTo
 * namespace also declares an observer contract that takes the same pair.
 */
using System;

namespace CalraTo.DataBinding
{
	public class ValueChangeEventArgs : EventArgs
	{
		public string Key { get; }
		public object Value { get; }

		public ValueChangeEventArgs(string key, object value)
		{
			Key = key;
			Value = value;
		}
	}

	/// <summary>
	/// One bound value; the objects bound to its key listen to ValueChanged.
	/// </summary>
	public class BindingItem
	{
		private object m_Value;

		public string Key { get; }

		public event EventHandler<ValueChangeEventArgs> ValueChanged;

		public BindingItem(string key)
		{
			Key = key;
		}

		public object Value
		{
			get => m_Value;
			// Raises the event on every assignment, even when the value is unchanged.
			set
			{
				m_Value = value;
				ValueChanged?.Invoke(this, new ValueChangeEventArgs(Key, value));
			}
		}
	}
}

namespace CalraTo
{
	public interface IDataBindingObserver
	{
		void ValueChanged(string key, object value);
	}
}
