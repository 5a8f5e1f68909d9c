/*
 * Parses RRGGBB or RRGGBBAA hex, ignoring surrounding spaces, "#" and "0x". For example, "#FF8000"
 * gives (1, 0.502, 0, 1). Strings shorter than six characters give opaque black.
 */
using System;
using UnityEngine;
using System.Globalization;

namespace CalraTo.Viewer.Utils
{
    public class ColorUtils
    {

        public static Color Parse(string hex)
        {
            Color myColor = Color.black;

            // Remove extraneous characters
            hex = hex.Trim();
            // Replace removes every occurrence, not just a leading one.
            hex = hex.Replace("0x", "");
            hex = hex.Replace("#", "");

            if (hex.Length >= 6)
            {
                // Skip invalid strings
                byte red = 0;
                byte green = 0;
                byte blue = 0;
                byte alpha = 255;

                // A non-hex pair makes byte.Parse throw FormatException. Characters past the
                // eighth are ignored.
                red = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
                green = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
                blue = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
                if (hex.Length >= 8)
                {
                    alpha = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
                }
                myColor = new Color(red / 255.0f, green / 255.0f, blue / 255.0f, alpha / 255.0f);
            }
            return myColor;
        }
    }
}
