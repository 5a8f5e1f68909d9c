/*
 * Collects each key once. GetData reads the keys' current values from the manager at call time,
 * skips nulls and stores each value's ToString. Clear forgets the keys but leaves the values in
 * the manager.
 */
using System.Collections.Generic;

namespace CalraTo.DataBinding
{
	/// <summary>
	/// Keys whose binding values are exported with the meeting
	/// </summary>
	public class DataExporter
	{
		private IDataBindingManager m_Manager;
		private List<string> m_Keys = new List<string>();

		public DataExporter(IDataBindingManager manager)
		{
			m_Manager = manager;
		}

		public void AddKey(string key)
		{
			if (!m_Keys.Contains(key))
			{
				m_Keys.Add(key);
			}
		}

		public Dictionary<string, string> GetData()
		{
			var data = new Dictionary<string, string>();

			foreach (var key in m_Keys)
			{
				var value = m_Manager.GetValue(key);

				if (value != null)
				{
					data[key] = value.ToString();
				}
			}

			return data;
		}

		public void Clear()
		{
			m_Keys.Clear();
		}
	}
}
