/*
 * Two reset hooks: one for the default state and one for its reverse.
 */
namespace CalraTo.Viewer.Presentation.Animations
{
    public interface IDefaultBehaviour
    {
        void SetDefault();
        void SetDefaultReverse();
    }
}
