using System.Collections.Generic;

namespace CalraTo.Viewer.Interfaces
{
    /// <summary>
    /// Interface providing presentation links
    /// </summary>
    public interface IPresentationLinks
    {
        /// <summary>
        /// String keys map to int values, and the setter lets callers replace the whole dictionary.
        /// </summary>
        Dictionary<string, int> PresentationLinks { get; set; }
        void LoadPresentationLinks();
    }
}
