using CalraTo.DataBinding;
using UnityEngine;

/// <summary>
/// A component bound to a key of the viewer's data-binding store: it takes the key's value when it changes
/// and writes its own value to the key (UpdateSource).
/// </summary>
public class DataBindingObject : MonoBehaviour
{
	[SerializeField] protected string _key;
	[SerializeField] protected bool _setDefaultValueToSource;
	protected object _value;

	public string Key
	{
		get => _key;
		set => _key = value;
	}

	public object Value
	{
		get => _value;
		set => _value = value;
	}

	public bool SetDefaultValueToSource => _setDefaultValueToSource;

	public IDataBindingManager DataBindingManager => ViewerData.DataBindingManager;

	protected virtual void Awake()
	{
		DataBindingManager?.RegisterComponent(this);
	}

	protected virtual void OnDestroy()
	{
		DataBindingManager?.UnregisterComponent(this);
	}

	public object GetDefaultValue()
	{
		return GetValue();
	}

	protected virtual object GetValue()
	{
		return _value;
	}

	protected virtual void SetValue(object value)
	{
		_value = value;
	}

	public void SetValue(object sender, ValueChangeEventArgs e)
	{
		SetValue(e.Value);
	}

	protected virtual void UpdateSource(object value)
	{
		_value = value;
		DataBindingManager?.SetValue(Key, value);
	}
}
