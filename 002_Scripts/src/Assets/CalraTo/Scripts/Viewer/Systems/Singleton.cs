/*
 * Generic MonoBehaviour base that keeps one live component of type T, reachable through the static
 * Instance property. Instance lazily finds an existing T in the scene or creates a new GameObject
 * named after the type, and returns null once the application has started quitting. Awake claims
 * the slot when it is empty, destroys this GameObject if another instance already holds it, then
 * calls RegisterEvents once. OnDestroy undoes the registration and frees the slot.
 */
using UnityEngine;

namespace CalraTo.XR.EventSystem
{
    public class Singleton<T> : MonoBehaviour where T : Component
    {
        public static bool SINGLETON_DEBUG = false;
        private bool eventRegistered = false;
        private static bool isQuit = false;
        /// <summary>
        /// Static per closed generic type, so Singleton&lt;A&gt; and Singleton&lt;B&gt; keep
        /// separate instances.
        /// </summary>
        protected static T instance;
        /// <summary>
        /// Flag determining if destroy when switching scenes.
        /// </summary>
        public bool DontDestroy
        {
            // Persistence depends on a DontDestroyOnLoad component being present; that component
            // marks the GameObject in its own Start.
            get { return gameObject.GetComponent<DontDestroyOnLoad>() != null; }
            set
            {
                if (!value && DontDestroy)
                    Destroy(GetComponent<DontDestroyOnLoad>());
                if (value && !DontDestroy)
                    gameObject.AddComponent<DontDestroyOnLoad>();
            }
        }
        /// <summary>
        /// Access the only singleton instance.
        /// </summary>
        public static T Instance
        {
            get
            {
                // isQuit stops calls made during shutdown from spawning a fresh GameObject.
                if (instance == null && !isQuit)
                {
                    instance = (T)FindObjectOfType(typeof(T));
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        public static bool IsCreated { get { return instance != null; } }

        public static bool IsInstanceNull()
        {
            if (instance == null)
                return true;

            return false;
        }

        public void ClearInstances()
        {
            if (FindObjectsOfType(typeof(T)).Length > 1 && instance != this)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Is called on Unity's Awake.
        /// </summary>
        public virtual void Awake()
        {
            // Instance returns whatever FindObjectOfType locates, which may be this object or
            // another T.
            if (!IsCreated)
                instance = Instance;
            else if (instance != this)
                Destroy(gameObject);

            if (SINGLETON_DEBUG)
                Debug.Log(string.Format("{0}.Awake()", typeof(T).Name));

            if (!eventRegistered)
                RegisterEvents();
        }

        public virtual void OnApplicationQuit()
        {
            isQuit = true;
        }

        public virtual void OnDestroy()
        {
            // Skipped during quit, so overrides of UnRegisterEvents are not called at shutdown.
            if (!isQuit && eventRegistered) UnRegisterEvents();
            if (instance == this) instance = null;
        }

        protected virtual void RegisterEvents()
        {
            if (SINGLETON_DEBUG)
                Debug.Log(string.Format("{0}.RegisterEvents()", typeof(T).Name));
            eventRegistered = true;
        }

        protected virtual void UnRegisterEvents()
        {
            eventRegistered = false;
        }
    }
}
