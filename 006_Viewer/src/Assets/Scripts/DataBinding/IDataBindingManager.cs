/*
 * Contract of a key-value binding store. Observers and DataBindingObject components register per
 * key, and values are set and read raw, typed or as text. Keys can be grouped, and the store
 * exposes an Exporter and an OnValueSetted callback that receives a key and a text value.
 */
using System.Collections.Generic;

namespace CalraTo.DataBinding
{
	public delegate void OnValueSettedDel(string key, string value);

	public interface IDataBindingManager
	{
		bool DEBUG { get; }
		OnValueSettedDel OnValueSetted { get; set; }
		DataExporter Exporter { get; set; }

		void RegisterObserver(IDataBindingObserver observer, string key);
		void UnregisterObserver(IDataBindingObserver observer, string key);
		void RegisterComponent(DataBindingObject obj);
		void UnregisterComponent(DataBindingObject obj);
		void SetValue(string key, object value);
		object GetValue(string key);
		T GetValue<T>(string key);
		string GetTextValue(string key);
		void UpdateTextValue(string key, string textValue);
		void AddToGroup(string group, string key);
		List<string> GetGroup(string group);
		bool ContainsKey(string key);
		void RemoveKey(string key);
		void Clear();
	}
}
