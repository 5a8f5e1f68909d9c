/*
 * At Start, registers each key set in the inspector with the shared exporter.
 */
using UnityEngine;

public class DataExportKeys : MonoBehaviour
{
	public string[] Keys;

	private void Start()
    {
	    foreach(var key in Keys)
        {
             DataBindingSingleton.InstanceManager.Exporter.AddKey(key);
        }
	}
}
