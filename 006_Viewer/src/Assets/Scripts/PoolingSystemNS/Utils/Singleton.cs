/*
 * Provides one shared component of type T for each closed generic type, found in the scene or
 * created on first access. Awake fills the slot through the getter when it is empty and destroys
 * the game object of any later duplicate. OnDestroy frees the slot, so the next access searches or
 * creates again. After application quit the getter stops creating objects. RegisterEvents and
 * UnRegisterEvents give subclasses a hook, paired through the eventRegistered flag.
 */
using UnityEngine;

namespace CalraTo.PoolingSystemNS.Utils
{
    public class Singleton<T> : MonoBehaviour where T : Component
    {
        public static bool SINGLETON_DEBUG = false;
        private bool eventRegistered = false;
        private static bool isQuit = false;
        /// <summary>
        /// Persistence is tracked only by whether a DontDestroyOnLoad component is present; that
        /// component's Start makes the actual call.
        /// </summary>
        public bool DontDestroy
        {
            get { return gameObject.GetComponent<DontDestroyOnLoad>() != null; }
            set
            {
                if (!value && DontDestroy) { Destroy(GetComponent<DontDestroyOnLoad>()); }
                if (value && !DontDestroy) { gameObject.AddComponent<DontDestroyOnLoad>(); }
            }
        }
        protected static T instance;
        public static T Instance
        {
            get
            {
                // Once quitting, no search or creation happens, so late calls from teardown code
                // get whatever is stored, possibly null.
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
        public static bool IsInstanceNull() { return instance == null; }
        public void ClearInstances()
        {
            if (FindObjectsOfType(typeof(T)).Length > 1)
            {
                if (instance != this)
                {
                    Destroy(gameObject);
                }
            }
        }
        public virtual void Awake()
        {
            if (!IsCreated)
            { 
                instance = Instance;
            }
            else if (instance != this)
            {
                Destroy(this.gameObject);
            }
            if (SINGLETON_DEBUG)
            {
                Debug.Log(string.Format("{0}.Awake()", typeof(T).Name));
            }
            if (!eventRegistered)
            {
                RegisterEvents();
            }
        }
        public virtual void OnApplicationQuit() { isQuit = true;  }
        public virtual void OnDestroy()
        {
            if (!isQuit)
            {
                if (eventRegistered)
                {
                    UnRegisterEvents();
                }
            }

            if (instance == this)
            {
                instance = null;
            }
        }
        /// <summary>
        /// Overrides should call the base so eventRegistered is set; otherwise OnDestroy never
        /// calls UnRegisterEvents.
        /// </summary>
        protected virtual void RegisterEvents()
        {
            if (SINGLETON_DEBUG)
            {
                Debug.Log(string.Format("{0}.RegisterEvents()", typeof(T).Name));
            }
            eventRegistered = true;
        }
        protected virtual void UnRegisterEvents()
        {
            eventRegistered = false;
        }
    }
}
