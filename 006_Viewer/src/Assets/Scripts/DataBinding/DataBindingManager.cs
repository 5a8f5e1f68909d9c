using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalraTo.DataBinding
{
	/// <summary>
	/// Clase encargada de manejar los objetos enlazados a datos y sus datos
	/// </summary>
	public class DataBindingManager : IDataBindingManager
	{
		/// <summary>
		/// Always false, so the debug logs below stay off unless this line changes.
		/// </summary>
		public bool DEBUG => false;

		//BindingItems
		private Dictionary<string, BindingItem> m_BindingItems = new Dictionary<string, BindingItem>();

		//Buffer values
		private Dictionary<string, object> m_Buffer = new Dictionary<string, object>();

		//DataBindingObject TextValues
		private Dictionary<string, string> m_DataBindingObjectTextValues = new Dictionary<string, string>();

		/// <summary>
		/// The Groups
		/// </summary>
		private Dictionary<string, List<string>> m_Groups = new Dictionary<string, List<string>>();

		//Manager observers
		private Dictionary<string, List<IDataBindingObserver>> m_Observers = new Dictionary<string, List<IDataBindingObserver>>();

		/// <summary>
		/// Receives the value as text (or null), after the item's listeners and before the key
		/// observers.
		/// </summary>
		public OnValueSettedDel OnValueSetted { get; set; }

		public DataExporter Exporter { get; set; }

		/// <summary>
		/// Constructor de la instancia
		/// </summary>
		public DataBindingManager()
		{
			Exporter = new DataExporter(this);
		}

		/// <summary>
		/// Register an observer of a source
		/// </summary>
		public void RegisterObserver(IDataBindingObserver observer, string key)
		{
			// Registering the same observer twice for a key has no extra effect.
			if (!m_Observers.ContainsKey(key))
			{
				m_Observers.Add(key, new List<IDataBindingObserver>());
			}

			if (!m_Observers[key].Contains(observer))
			{
				m_Observers[key].Add(observer);
			}
		}

		/// <summary>
		/// Unregister an observer of a source
		/// </summary>
		public void UnregisterObserver(IDataBindingObserver observer, string key)
		{
			if (m_Observers.ContainsKey(key) && m_Observers[key].Contains(observer))
			{
				m_Observers[key].Remove(observer);
			}
		}

		/// <summary>
		/// Register a DataBindingObject
		/// </summary>
		public void RegisterComponent(DataBindingObject obj)
		{
			// Objects without a key are not bound at all.
			if (String.IsNullOrEmpty(obj.Key))
			{
				return;
			}

			if (obj is InputDataBindingObject)
			{
				// Registration overwrites the stored text with the object's current TextValue,
				// even when that is null.
				if (m_DataBindingObjectTextValues.ContainsKey(obj.Key))
				{
					m_DataBindingObjectTextValues[obj.Key] = (obj as InputDataBindingObject).TextValue;
				}
				else
				{
					m_DataBindingObjectTextValues.Add(obj.Key, (obj as InputDataBindingObject).TextValue);
				}
			}

			//Create binding item
			BindingItem bindingItem = null;
			// The first registration for a key creates the item and can seed it with the object's
			// default. The object subscribes only afterwards, so it is not notified of that
			// default.
			if (!m_BindingItems.ContainsKey(obj.Key))
			{
				if (DEBUG)
					Debug.Log(String.Format("DataObjectsManager.CreateBindingItem({0})", obj.Key));

				bindingItem = new BindingItem(obj.Key);
				m_BindingItems.Add(obj.Key, bindingItem);

				if (obj.SetDefaultValueToSource)
				{
					if (DEBUG)
						Debug.Log(String.Format("DataObjectsManager.GetDefaultValue {0}", obj.Key));

					SetValue(obj.Key, obj.GetDefaultValue());
				}
			}
			else
			{
				if (DEBUG)
					Debug.Log(String.Format("DataObjectsManager.UseExistingBindingItem({0})", obj.Key));

				bindingItem = m_BindingItems[obj.Key];
				// Later registrations receive the stored value directly so they match the objects
				// already bound.
				obj.SetValue(bindingItem, new ValueChangeEventArgs(obj.Key, m_BindingItems[obj.Key].Value));
			}

			// There is no guard against repeats; registering the same object twice subscribes it
			// twice.
			bindingItem.ValueChanged += obj.SetValue;
		}

		/// <summary>
		/// Unregister a DataBindingObject
		/// </summary>
		public void UnregisterComponent(DataBindingObject obj)
		{
			// The item and its text value stay after unregistering.
			if (m_BindingItems.ContainsKey(obj.Key))
			{
				m_BindingItems[obj.Key].ValueChanged -= obj.SetValue;
			}
		}

		/// <summary>
		/// Modify data in DataObjectsManager.
		/// </summary>
		public void SetValue(string key, object value)
		{

			//Create binding item
			if (!m_BindingItems.ContainsKey(key))
			{
				// Setting an unknown key creates its item, so ContainsKey becomes true even when
				// the value is null.
				m_BindingItems.Add(key, new BindingItem(key));
			}

			//Set value
			m_BindingItems[key].Value = value;

			//OnValueSetted
			if (OnValueSetted != null)
			{
				OnValueSetted(key, value != null ? value.ToString() : null);
			}

			//RaiseValueChanged in observer
			if (m_Observers.ContainsKey(key))
			{
				foreach (IDataBindingObserver observer in m_Observers[key])
				{
					observer.ValueChanged(key, value);
				}
			}

			//Save buffer
			m_Buffer[key] = value;
		}

		/// <summary>
		/// Return the value related to the key.
		/// </summary>
		public object GetValue(string key)
		{
			// An unknown key and a stored null both return null; use ContainsKey to tell them
			// apart.
			if (m_BindingItems.ContainsKey(key))
			{
				return m_BindingItems[key].Value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Return the value related to the key.
		/// </summary>
		public string GetTextValue(string key)
		{
			// Text values are stored apart from binding items, so a key can have text without a
			// value and the reverse.
			if (m_DataBindingObjectTextValues.ContainsKey(key))
			{
				return m_DataBindingObjectTextValues[key];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Update binding value
		/// </summary>
		public void UpdateTextValue(string key, string textValue)
		{
			if (m_DataBindingObjectTextValues.ContainsKey(key))
			{
				m_DataBindingObjectTextValues[key] = textValue;
			}
			else
			{
				m_DataBindingObjectTextValues.Add(key, textValue);
			}
		}

		/// <summary>
		/// Return the value related to the key.
		/// </summary>
		public T GetValue<T>(string key)
		{
			if (key == null)
			{
				return default(T);
			}

			if (m_BindingItems.ContainsKey(key))
			{
				// A stored value of another type throws InvalidCastException. A stored null with a
				// value-type T throws NullReferenceException.
				return (T)m_BindingItems[key].Value;
			}
			else
			{
				return default(T);
			}
		}

		public void AddToGroup(string group, string key)
		{
			if (!m_Groups.ContainsKey(group))
			{
				m_Groups.Add(group, new List<string>());
			}

			// A key is listed once per group, in order of first addition.
			if (!m_Groups[group].Contains(key))
			{
				m_Groups[group].Add(key);
			}
		}

		public List<string> GetGroup(string group)
		{
			List<string> groupItems = null;

			if (m_Groups.ContainsKey(group))
			{
				// Returns the stored list itself, so a caller's changes alter the group. An
				// unknown group gets a new empty list that is not stored.
				groupItems = m_Groups[group];
			}

			if (groupItems == null)
			{
				groupItems = new List<string>();
			}

			return groupItems;
		}

		/// <summary>
		/// Check if the key exists in DataObjectsManager
		/// </summary>
		public bool ContainsKey(string key)
		{
			return m_BindingItems.ContainsKey(key);
		}

		/// <summary>
		/// Remove a key and his value from DataObjectsManager
		/// </summary>
		public void RemoveKey(string key)
		{
			if (m_BindingItems.ContainsKey(key))
			{
				// Objects still subscribed to the removed item keep their handler but stop
				// receiving updates, since later sets create a new item.
				m_BindingItems.Remove(key);
			}

			if (m_Buffer.ContainsKey(key))
			{
				m_Buffer.Remove(key);
			}

			if (m_DataBindingObjectTextValues.ContainsKey(key))
			{
				m_DataBindingObjectTextValues.Remove(key);
			}

			// This removes a group whose name equals the key, not the key from the groups that
			// contain it.
			if (m_Groups.ContainsKey(key))
			{
				m_Groups.Remove(key);
			}

			if (m_Observers.ContainsKey(key))
			{
				m_Observers.Remove(key);
			}
		}

		/// <summary>
		/// Clear the data that is binding
		/// </summary>
		public void Clear()
		{
			if (DEBUG)
				Debug.Log("DataObjectsManager.Clear()");

			// m_Buffer is not cleared here, unlike in RemoveKey. OnValueSetted is dropped, so its
			// subscribers must attach again.
			m_BindingItems.Clear();
			Exporter.Clear();			
			m_DataBindingObjectTextValues.Clear();
			m_Groups.Clear();
			m_Observers.Clear();
			OnValueSetted = null;
		}
	}

}
