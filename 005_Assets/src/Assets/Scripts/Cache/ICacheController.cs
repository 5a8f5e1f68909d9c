/*
 * Exposes one method that clears the app's cache.
 */
namespace CalraTo.Assets.Scripts.Cache
{
    public interface ICacheController
    {
        void ClearCache();
    }
}
