/*
 * Lists the app's AR phases, which ArFoundationController and UIManager switch on.
 */
namespace CalraTo.AR
{
    public enum CalraToArState
    {
        //AR
        Initializing,

        LoadingContent,
        SurfaceSearching,
        ObjectPlacing,
        Presentation,
        PresentationEditing,
    }
}
