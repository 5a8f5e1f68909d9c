/*
 * Captures Unity's main-thread synchronization context and thread id before the first scene loads.
 * It also provides a lazily created MonoBehaviour host that is hidden and survives scene changes.
 */
using System.Threading;
using UnityEngine;

namespace UnityAsyncAwaitUtil {
    public class AsyncCoroutineRunner : MonoBehaviour {
        private static AsyncCoroutineRunner _instance;
        public static AsyncCoroutineRunner Instance {
            get {
                // Unity's overloaded equality treats a destroyed object as null, so a destroyed
                // runner is created again.
                if (_instance == null) {
                    // Create a new game object and tie this sync context to it
                    _instance  = new GameObject("AsyncCoroutineRunner").AddComponent<AsyncCoroutineRunner>();
                }
                return _instance;
            }
        }

        void Awake() {
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(gameObject);
        }
    }

    public static class SyncContextUtil {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Install() {
            // This runs on the main thread before any scene loads, so Current is Unity's own
            // context at this point.
            UnitySynchronizationContext = SynchronizationContext.Current;
            UnityThreadId = Thread.CurrentThread.ManagedThreadId;
        }
        public static int UnityThreadId { get; private set; }
        public static SynchronizationContext UnitySynchronizationContext {get; private set;}
    }
}
