using UnityEngine;

namespace CalraTo.Utils
{
    /// <summary>
    /// <para> - Clase para ser implementar el patrón singleton. Deriva de MonoBehaviour por lo que es única en cada escena. </para>
    /// <para> - Para utilizarla hay que heredar de ella especificando como template parameter la propia clase en la que se hereda.</para>
    /// <para> - Ejemplo de cabecera: public class InputManager : Singleton<a href="InputManager">InputManager</a> </para>
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Component
    {
        /// <summary>
        /// Static per closed generic type, so it is switched on separately for each T.
        /// </summary>
        public static bool SINGLETON_DEBUG = false;

        /// <summary>
        /// Indicate if we use DontDestroy(gameobject);
        /// </summary>
        public bool DontDestroy
        {
            get
            {
                // The flag is stored as the presence of a DontDestroyOnLoad component, not as a
                // field.
                return gameObject.GetComponent<DontDestroyOnLoad>() != null;
            }
            set
            {
                if (!value && DontDestroy)
                {
                    Destroy(GetComponent<DontDestroyOnLoad>());
                }

                if (value && !DontDestroy)
                {
                    gameObject.AddComponent<DontDestroyOnLoad>();
                }
            }
        }

        /// <summary>
        /// The instance
        /// </summary>
        protected static T instance;

        /// <summary>
        /// Devuelve la instancia para poder usar los métodos que contiene.
        /// </summary>
        public static T Instance
        {
            get
            {
                // Once OnApplicationQuit has run, the getter never creates an object and returns
                // whatever is still registered, possibly null.
                if (instance == null && isQuit == false)
                {
                    // An existing component in the scene is preferred. A new GameObject named
                    // after the type is created only when none is found.
                    instance = (T)FindObjectOfType(typeof(T));

                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }


                return instance;
            }
        }

        public static bool IsCreated
        {
            get
            {
                return instance != null;
            }
        }

        /// <summary>
        /// Comprueba si la instancia es null
        /// </summary>
        public static bool IsInstanceNull()
        {
            return instance == null;
        }

        /// <summary>
        /// Destruye las instancias restantes.
        /// </summary>
        public void ClearInstances()
        {
            // Destroys this object only when it is not the registered instance and more than one
            // exists.
            if (FindObjectsOfType(typeof(T)).Length > 1 && instance != this)
            {
                Destroy(gameObject);
            }

        }

        private bool eventRegistered;

        /// <summary>
        /// Registra esta misma instancia.
        /// </summary>
        public virtual void Awake()
        {
            // The first Awake registers through the lookup. A later one destroys its whole
            // GameObject, with any other components on it, when it is not the registered instance.
            if (!IsCreated)
            {
                instance = Instance;
            }
            else
            {
                if (instance != this)
                {
                    Destroy(gameObject);
                }
            }

            if (SINGLETON_DEBUG)
            {
                Debug.Log(string.Format("{0}.Awake()", typeof(T).Name));
            }

            // Overrides of RegisterEvents must call the base, because the flag it sets is what
            // makes OnDestroy call UnRegisterEvents.
            if (!eventRegistered)
            {
                RegisterEvents();
            }
        }

        /// <summary>
        /// Static per T and never reset to false, so after quit begins Instance stops creating for
        /// the rest of the run.
        /// </summary>
        private static bool isQuit = false;

        /// <summary>
        /// Called when [application quit].
        /// </summary>
        public virtual void OnApplicationQuit()
        {
            isQuit = true;
        }

        /// <summary>
        /// Called when [destroy].
        /// </summary>
        public virtual void OnDestroy()
        {
            // UnRegisterEvents is skipped once OnApplicationQuit has run.
            if (!isQuit)
            {
                if (eventRegistered)
                {
                    UnRegisterEvents();
                }
            }
            // Only the registered instance clears the static, so destroying a duplicate leaves the
            // live one in place.
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Registers the events.
        /// </summary>
        protected virtual void RegisterEvents()
        {
            if (SINGLETON_DEBUG)
            {
                Debug.Log(string.Format("{0}.RegisterEvents()", typeof(T).Name));
            }
            eventRegistered = true;
        }

        /// <summary>
        /// Uns the register events.
        /// </summary>
        protected virtual void UnRegisterEvents()
        {
            eventRegistered = false;
        }
    }
}
