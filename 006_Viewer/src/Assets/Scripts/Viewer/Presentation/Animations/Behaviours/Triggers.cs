/*
 * Events that can start an animation behaviour, from none or start through pointer, input, scroll,
 * key and activation.
 */
namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public enum Triggers
    {
        None,
        OnStart,
        OnHover,
        OnPress,
        OnSelect,
        OnClick,
        OnDoubleClick,
        OnDrag,
        OnDrop,
        OnInput,
        OnToolTip,
        OnScroll,
        OnKey,
        OnActivate,
    }


}
