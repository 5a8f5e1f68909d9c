/*
 * Static event raised when a binding store is announced; only this assembly raises it.
 */
using System;

namespace CalraTo.DataBinding
{
	public static class DataBindingEvents
	{
		public static event Action OnDataBindingManagerCreated;

		internal static void RaiseDataBindingManagerCreated()
		{
			OnDataBindingManagerCreated?.Invoke();
		}
	}
}
