/*
 * Generic MonoBehaviour base that keeps one shared instance of T. On first access, Instance finds
 * T in the scene or creates it on a new GameObject. Awake adopts the first instance and destroys
 * the GameObjects of later duplicates. OnDestroy clears the static reference when the adopted one
 * goes away. isQuit, set on application quit, stops Instance from creating objects during
 * shutdown. Subclasses override RegisterEvents and UnRegisterEvents to attach and detach handlers.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Component
{
    /// <summary>
    /// When true, Awake and RegisterEvents log the type name.
    /// </summary>
    public static bool SINGLETON_DEBUG = false;

    /// <summary>
    /// Controls survival across scene loads by adding or removing a DontDestroyOnLoad component,
    /// which does the actual marking in its own Start.
    /// </summary>
    public bool DontDestroy
    {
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

        get
        {
            return gameObject.GetComponent<DontDestroyOnLoad>() != null;
        }
    }

    public static T Instance
    {
        get
        {
            if (instance == null && !isQuit)
            {
                // FindObjectOfType returns only active objects, so an inactive T in the scene is
                // not found and a new one is created.
                instance = FindObjectOfType(typeof(T)) as T;

                if (instance == null)
                {
                    // AddComponent runs the new component's Awake at once. That Awake still sees
                    // instance as null, calls Instance again, and finds this new object.
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }

            // Once quit has begun, this returns null if no instance remains.
            return instance;
        }
    }

    public static bool IsCreated
    {
        get { return instance != null; }
    }

    public static bool IsInstanceNull()
    {
        return instance == null;
    }

    public void ClearInstances()
    {
        // Destroys this GameObject only when more than one T exists and this one is not the
        // adopted instance.
        if (FindObjectsOfType(typeof(T)).Length > 1 && instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// True for this component between RegisterEvents and UnRegisterEvents.
    /// </summary>
    bool eventRegistered = false;
    /// <summary>
    /// Static per T and never cleared by this class, so after quit, Instance creates nothing for
    /// the rest of the run.
    /// </summary>
    static bool isQuit = false;


    public virtual void Awake()
    {
        // The first Awake sets instance through Instance, which searches the scene and may pick
        // any active T.
        if (!IsCreated)
            instance = Instance;
        else
        {
            // Destroy is deferred to the end of the frame, so the debug log and RegisterEvents
            // below still run for a duplicate.
            if (instance != this)
                Destroy(gameObject);
        }

        if (SINGLETON_DEBUG)
        {
            Debug.Log(string.Format("{0}.Awake()", typeof(T).Name));
        }

        // Subclasses that override RegisterEvents must call base, or eventRegistered stays false
        // and OnDestroy never unregisters.
        if (!eventRegistered)
        {
            RegisterEvents();
        }
    }

    public virtual void OnApplicationQuit()
    {
        isQuit = true;
    }

    public virtual void OnDestroy()
    {
        // Unregistering is skipped once quit has begun.
        if (!isQuit && eventRegistered)
        {
            UnRegisterEvents();
        }
        // Only the adopted instance clears the reference, so destroying a duplicate leaves it in
        // place.
        if (instance == this)
            instance = null;
    }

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

    /// <summary>
    /// Static fields of a generic class are per closed type, so each T has its own instance and
    /// isQuit.
    /// </summary>
    protected static T instance;
}
