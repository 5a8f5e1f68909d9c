using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;


namespace CalraTo.XR.EventSystem
{
    /// <summary>
    /// Component for holding event arguments as key-value pairs.
    /// Used for specific chnaging of animator property (determined in key) of specific layer (determined in key).
    /// </summary>
    public class XrEventArgsBehavior : MonoBehaviour
    {
        public List<XrEventArgBehaviour> Args;

        public string GetValue(string key)
        {
            // For duplicate names the first entry wins. A null list or an unknown key returns
            // null.
            return Args?.FirstOrDefault(x => x.Name == key)?.Value;
        }
    }

    /// <summary>
    /// Key-value pair class.
    /// </summary>

    [Serializable]
    public class XrEventArgBehaviour
    {
        public string Name;
        public string Value;
    }
}
