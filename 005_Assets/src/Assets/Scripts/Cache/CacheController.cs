/*
 * Clears Unity's asset bundle cache. It logs a warning when Caching.ClearCache returns false
 * because the cache is in use.
 */
using UnityEngine;
using DependencyInjectionFramework;

namespace CalraTo.Assets.Scripts.Cache
{
    public class CacheController : BaseInjectableObject, ICacheController
    {
        public void ClearCache()
        {
            if (Caching.ClearCache()) Debug.Log("Successfully cleaned the cache.");
            else Debug.LogWarning("Cache is being used.");
        }
    }
    
}
