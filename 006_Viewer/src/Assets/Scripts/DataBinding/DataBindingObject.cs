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

	private bool m_Registered;

	/// <summary>
	/// The bound key: the object takes its value as it changes from the moment the key is set.
	/// </summary>
	public string Key
	{
		get => _key;
		set
		{
			// Unregister under the old key before the key changes. Otherwise the component would
			// stay registered there. A null or empty key leaves the object unbound, because
			// Register skips it.
			Unregister();
			_key = value;
			Register();
		}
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
		Register();
	}

	protected virtual void OnDestroy()
	{
		Unregister();
	}

	private void Register()
	{
		// Registers at most once. Nothing happens while the key is empty or no store exists yet,
		// and such an object stays unbound until Key is set again.
		if (!m_Registered && !string.IsNullOrEmpty(_key) && DataBindingManager != null)
		{
			DataBindingManager.RegisterComponent(this);
			m_Registered = true;
		}
	}

	private void Unregister()
	{
		if (m_Registered)
		{
			DataBindingManager?.UnregisterComponent(this);
			m_Registered = false;
		}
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
		// Written under the current Key. With no store, only the local value changes.
		DataBindingManager?.SetValue(Key, value);
	}
}
