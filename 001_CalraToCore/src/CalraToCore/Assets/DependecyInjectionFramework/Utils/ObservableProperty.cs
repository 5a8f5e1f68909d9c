/*
 * Holds a value and raises OnValueChanged, with the owner as sender, whenever a set actually
 * changes it. Each handler added through the event is also recorded in a list, so RemoveAllEvents
 * can unsubscribe all of them at once. SetValueSilently writes without notifying anyone, and Throw
 * fires the event with whatever value is current.
 */
using System;
using System.Collections.Generic;

namespace DependecyInjectionFramework.Utils
{
	public class ObservableProperty<T>
	{
		#region PROPERTIES
		private T m_Value;
		private object m_Owner { get; set; }

		public virtual T Value
		{
			get { return m_Value; }
			set
			{
				// Setting null over null does nothing, and so does a value that Equals the current
				// one; only a real change stores the value and notifies.
				if ((m_Value == null && value != null) || (m_Value != null && !m_Value.Equals(value)))
				{
					m_Value = value;
					m_OnValueChanged?.Invoke(m_Owner, m_Value);
				}
			}
		}
		#endregion

		#region EVENTS
		List<EventHandler<T>> delegates = new List<EventHandler<T>>();
		private event EventHandler<T> m_OnValueChanged;
		public event EventHandler<T> OnValueChanged
		{
			add
			{
				m_OnValueChanged += value;
				delegates.Add(value);
			}

			remove 
			{
				m_OnValueChanged -= value;
				delegates.Remove(value);
			}
		}
		#endregion

		#region CONSTRUCTORS
		public ObservableProperty()
		{
			// Without an explicit owner, handlers receive the property itself as sender.
			m_Owner = this;
		}

		public ObservableProperty(object owner)
		{
			m_Owner = owner;
		}
		#endregion

		#region METHODS

		public void SetValueSilently(T value)
		{
			m_Value = value;
		}

		/// <summary>
		/// Invokes the change event with the current value
		/// </summary>
		/// 
		public void Throw()
		{
			m_OnValueChanged?.Invoke(m_Owner, m_Value);
		}

        /// <summary>
        /// Removes all subscribed events
        /// </summary>
        /// 
        public void RemoveAllEvents()
        {
            // A handler added twice sits in the list twice, so it is also removed twice here.
            foreach(var del in delegates)
            {
				m_OnValueChanged -= del;
            }

			delegates.Clear();
        }
        #endregion
    }
}
