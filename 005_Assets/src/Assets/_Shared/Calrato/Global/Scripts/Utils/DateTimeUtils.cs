/*
 * Parses a date string with Convert.ToDateTime under the current culture. On failure it logs an
 * error and returns default(DateTime) instead of throwing.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace CalraTo.Utils
{
    public static class DateTimeUtils
    {
        public static System.DateTime ParseDateTime(string date)
        {
            DateTime newDate = new DateTime();

            try
            {
                // A null string yields DateTime.MinValue without an exception.
                newDate = Convert.ToDateTime(date);
            }
            catch
            {
                Debug.LogErrorFormat("Cannot parse DateTime ({0}).", date);
            }

            return newDate;
        }
    }
}
