/*
 * Launches another application from the path the implementer exposes.
 */
namespace CalraTo.CrossPlatformUtils
{
    public interface IOpenAnotherApp
    {
        string Path { get; }
        void OpenAnotherApp();
    }
}
