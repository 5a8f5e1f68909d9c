/*
 * Window identifiers with explicit values from 100 to 110, so the numbers stay fixed if the
 * members are reordered.
 */
using UnityEngine;

public enum Windows
{
    AccountWindow = 100,
    SignInWindow = 101,
    SignUpWindow = 102,
    FileBrowserWindow = 103,
    SettingsWindow = 104,
    FeedbackWindow = 105,
    AboutWindow = 106,
    FileUploadWindow = 107,
    PresentationFeedbackWindow = 108,
    ConversionWindow = 109,
    TermsOfUseWindow = 110
}
