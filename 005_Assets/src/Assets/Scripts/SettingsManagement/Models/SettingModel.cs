/*
 * Holds one setting as a string key and string value in a local SQLite table, and reads the value
 * back as a bool, an int or raw text. A value that fails to parse is logged together with its key,
 * and the getter then returns false or 0, so callers always get a usable value.
 */
using UnityEngine;
using SQLite;

using CalraTo.Data.Models;
using CalraTo.Data.Attributes;

namespace CalraTo.SettingsManagement.Models
{
    [CalraToDbTable("Settings")]
    public class SettingModel
    {
        [PrimaryKey, AutoIncrement]
        public int LocalDbId { get; set; }
        public string SettingId { get; set; }
        public string SettingValue { get; set; }

        public SettingModel() { }

        public SettingModel(string id, string value)
        {
            SettingId = id;
            SettingValue = value;
        }

        public bool GetBool()
        {
            // bool.TryParse ignores case, so it reads back the "True" and "False" text that the
            // views write with bool.ToString().
            if (bool.TryParse(SettingValue, out bool result))
                return result;
            else
            {
                Debug.LogError("Cannot parse bool from SettingValue at SettingId:" + SettingId);
                return false;
            }
        }

        public int GetInt()
        {
            if (int.TryParse(SettingValue, out int result))
                return result;
            else
            {
                Debug.LogError("Cannot parse int from SettingValue at SettingId:" + SettingId);
                return 0;
            }
        }

        public string GetString()
        {
            return SettingValue;
        }
    }
}
