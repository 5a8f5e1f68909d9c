/*
 * Marks an animation that has a readable and settable EnDirection.
 */
namespace CalraTo.Viewer.Presentation.Animations
{
    public interface IDirectionAnimation
    {
        EnDirection Direction { get; set; }
    }
}
