using CalraTo.DataBinding;

public static class DataBindingSingleton
{
	public static IDataBindingManager InstanceManager { get; set; }
}
