/*
 * Loads every prefab under Resources/Prefabs into a name-keyed dictionary, where the first prefab
 * with a given name wins. LoadResources must run before GetPrefab, which returns null for unknown
 * keys.
 */
using CalraTo.Shared;
using System.Collections.Generic;
using UnityEngine;

namespace CalraTo.Viewer.Utils
{
	public class ResourcesManager : Singleton<ResourcesManager>
	{
		Dictionary<string, GameObject> m_Prefabs;

		public void LoadResources()
		{
			m_Prefabs = new Dictionary<string, GameObject>();

			GameObject[] prefabs = Resources.LoadAll<GameObject>("Prefabs");
			foreach (GameObject go in prefabs)
			{
				if (!m_Prefabs.ContainsKey(go.name))
				{
					m_Prefabs.Add(go.name, go);
				}
			}
		}

		public GameObject GetPrefab(string key)
		{
			if(m_Prefabs.ContainsKey(key))
            {
				return m_Prefabs[key];
			}

			return null;
		}
	}
}
