using CalraTo.DataBinding;

public static class DataBindingSingleton
{
	private static IDataBindingManager s_InstanceManager;

	/// <summary>
	/// The viewer's data-binding store; a store set here is announced (DataBindingEvents.OnDataBindingManagerCreated).
	/// </summary>
	public static IDataBindingManager InstanceManager
	{
		get => s_InstanceManager;
		set
		{
			s_InstanceManager = value;
			// Setting null raises no event. Setting a store again, even the same one, raises the
			// event again.
			if (value != null)
			{
				DataBindingEvents.RaiseDataBindingManagerCreated();
			}
		}
	}
}
