/*
 * Finds a file in the current media folder whose name matches with or without extension. It
 * returns the first match in GetFiles order, or an empty string. A missing folder makes GetFiles
 * throw.
 */
using CalraTo.Shared;
using System.IO;
using System.Linq;
using UnityEngine;

namespace CalraTo.Viewer.Utils
{
    /// <summary>
	/// Component for manage streaming links
	/// </summary>
	public class CalraToUrlManager : Singleton<CalraToUrlManager>
    {
        public string GetVideoURL(string nameVideo)
        {
            var path = Directory.GetFiles(Common.CurrentMediaPath).FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == nameVideo || Path.GetFileName(x) == nameVideo);
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }

            return "";
        }
    }
}
