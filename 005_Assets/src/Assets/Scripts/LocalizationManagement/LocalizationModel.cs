/*
 * Numbers the two supported languages, maps each number to its culture code, and carries a chosen
 * language ID inside an event argument.
 */
using System;
using System.Collections.Generic;

namespace CalraTo.LocalizationManagement
{
    public class LocalizationModel
    {
        public enum LanguagesID
        {
            /// <summary>
            /// These numbers are the column IDs that LocalizationController switches on when it
            /// picks English or Czech text.
            /// </summary>
            ENGLISH = 1,
            CZECH = 2,
        };

        public static Dictionary<LanguagesID, string> LanguagesIso = new Dictionary<LanguagesID, string>()
        {
            { LanguagesID.ENGLISH, "en-US" },
            { LanguagesID.CZECH, "cs-CZ" }
        };
    }

    public class LocalizationEventArgs : EventArgs
    {
        public LocalizationEventArgs(LocalizationModel.LanguagesID languageId)
        {
            LanguageID = languageId;
        }

        public LocalizationModel.LanguagesID LanguageID { get; private set; }
    }
}
