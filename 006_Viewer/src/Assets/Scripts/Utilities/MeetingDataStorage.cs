using System.Collections.Generic;
using UnityEngine;


namespace CalraTo.Utilities
{
    /// <summary>
    /// Process-wide store keyed by string. It is created lazily by the first add, so reads before
    /// that report the key as missing. A null key throws once the dictionary exists.
    /// </summary>
    public static class MeetingDataStorage
    {
        public static Dictionary<string, object> MeetingData { get; private set; }

        /// <summary>
        /// Adds a piece of player-configured data that remains in currently loaded scenario for the duration of the current viewer
        /// connection.
        /// </summary>
        /// <typeparam name="T">Type of the data</typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddDataValue<T>(string key, T value)
        {
            if (MeetingData == null)
                MeetingData = new Dictionary<string, object>();

            object obj = value;

            if (!MeetingData.ContainsKey(key))
            {
                MeetingData.Add(key, obj);
            }
            else
            {
                // A key's type is fixed by its first value. A value of a different type is refused
                // with an error, and a key holding null also fails this test.
                if (MeetingData[key] is T)
                {
                    MeetingData[key] = obj;
                }
                else
                {
                    Debug.LogErrorFormat("MeetingDataStorage: You are trying to retype value for key \"{0}\". Please, remove the key first.", key);
                }
            }
        }

        /// <summary>
        /// Retrieves a string value given by key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetDataValueString(string key)
        {
            if(MeetingData != null && MeetingData.ContainsKey(key))
            {
                try{
                    // A failed cast is caught, so non-string values yield null instead of
                    // throwing.
                    return (string)MeetingData[key];
                }catch{
                    Debug.LogErrorFormat("MeetingDataStorage: Value of key \"{0}\" is not string (returning null).", key);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieves a bool, int or float value given by key.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T? GetDataValue<T>(string key) where T : struct
        {
            if (MeetingData != null && MeetingData.ContainsKey(key))
            {
                // Unboxing needs the exact stored type. An int read as float throws
                // InvalidCastException, and nothing here catches it.
                return (T) MeetingData[key];
            }

            return null;
        }

        /// <summary>
        /// Removes all data in MeetingData dictionary. Should be called on connection close.
        /// </summary>
        public static void ClearData()
        {
            // Replaces the dictionary rather than nulling it, so later calls skip the lazy
            // creation.
            MeetingData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Removes the value and its key from the data storage if exists.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>True if the key exists and the value has been removed</returns>
        public static bool RemoveData(string key)
        {
            if (MeetingData != null)
            {
                if (MeetingData.ContainsKey(key))
                {
                    return MeetingData.Remove(key);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether the key has been constructed. If true, you will get
        /// the data value by using GetDataValue***
        /// </summary>
        public static bool ContainsKey(string key)
        {
            if (MeetingData != null)
            {
                return MeetingData.ContainsKey(key);
            }

            return false;
        }
    }
}
