/*
 * Style settings for a directory: color strings and a background image checksum. Properties
 * ignored by JSON convert each color string with the Parse extension.
 */
using Newtonsoft.Json;
using CalraTo.Utils;
using UnityEngine;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public class DirectoryStyleModel
    {
        public string BackgroundColor { get; set; }
        public string backgroundImageChecksum { get; set; }
        public string HeaderTextColor { get; set; }
        public string HeaderBackgroundColor { get; set; }

        [JsonIgnore]
        public Color? BackgroundColorAsColor
        {
            get
            {
                // Only null is turned into a null color; an empty string is still passed to Parse.
                if (BackgroundColor == null)
                    return null;
                else
                    return BackgroundColor.Parse();
            }
        }
        [JsonIgnore]
        public Color? HeaderTextColorAsColor
        {
            get
            {
                if (HeaderTextColor == null)
                    return null;
                else
                    return HeaderTextColor.Parse();
            }
        }
        [JsonIgnore]
        public Color? HeaderBackgroundColorAsColor
        {
            get
            {
                if (HeaderBackgroundColor == null)
                    return null;
                else
                    return HeaderBackgroundColor.Parse();
            }
        }
    }
}
