/// <summary>
/// String names for app screens. MAIN_MENU holds "Home" and PRESENTATION_VIEW holds
/// "CalraToViewer", so the constant names differ from their values.
/// </summary>
public static class Screens
{
    public const string LOGIN = "Login";
    public const string PRELOADER = "Preloader";
    public const string CALENDAR = "Calendar";
    public const string MAIN_MENU = "Home";
    public const string FILE_MANAGER = "FileManager";
    public const string PRESENTATION_VIEW = "CalraToViewer";
}
