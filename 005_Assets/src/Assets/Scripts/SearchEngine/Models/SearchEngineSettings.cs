/*
 * Holds the three switches that decide how search filters normalize text and whether folders may
 * appear in results.
 */
using CalraTo.SearchEngine.Models;

namespace CalraTo.SearchEngine.Models
{
    public struct SearchEngineSettings
    {              
		public bool UseDiacritism { 
            get; 
            set; 
        }

        public bool CaseSensitive
        {
            get;
            set;
        }

        public bool IncludeFoldersInResult
        {
            get;
            set;
        }
    }
}
