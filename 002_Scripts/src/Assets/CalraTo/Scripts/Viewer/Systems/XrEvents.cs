using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalraTo.XR.EventSystem
{
    /// <summary>
    /// Event thrower ID constants.
    /// </summary>
    public static class XrEventIdDefinition
    {
        /// <summary>
        /// IDs are matched by string equality. These are static fields, not constants, so they can
        /// be reassigned.
        /// </summary>
        public static string ShowLayer = "ShowLayer";
        public static string ShowLayerForced = "ShowLayerForced";
    }

    /// <summary>
    /// Event triggers for invoking thrown event.
    /// </summary>
    public enum XrEventTriggers
    {
        ON_START,
        ON_UPDATE,
        ON_MOUSE_DOWN,
        ON_MOUSE_UP,
        ON_TRIGGER_ENTER,
        NONE
    }

    /// <summary>
    /// Delegate for event handling methods.
    /// </summary>
    public delegate void XrEventDel(IEventThrower sender, XrEventArgs eventArgs);

    /// <summary>
    /// Space for declaring and invoking events.
    /// </summary>
    public class XrEventManager : Singleton<XrEventManager>
    {
        /// <summary>
        /// Event is raised by its thrower.
        /// </summary>
        public static event XrEventDel OnXrEventThrowed;

        /// <summary>
        /// Methods vhat invoke declared event.
        /// </summary>
        public void ThrownEvent(IEventThrower sender, XrEventArgs args)
        {
            // The event is static, so handlers subscribe without needing an instance. Calling
            // through Instance creates a manager object if none exists. Handlers run synchronously
            // in subscription order.
            OnXrEventThrowed?.Invoke(sender, args);
        }
    }

    /// <summary>
    /// Component for triggerring declared event. 
    /// </summary>
    public class XrEventThrower : MonoBehaviour, IEventThrower
    {
        [SerializeField, Tooltip("Trigger which invokes event.")]
        private XrEventTriggers m_Trigger;

        [SerializeField, Tooltip("Event ID for pairing with event handler, where actions are called.")]
        private string m_EventID;
        public string EventID { get { return m_EventID; } }

        [SerializeField, Tooltip("When using OnTriggerEnter event, use this for defining tag of colliding object.")]
        private string m_ColliderTag;

        public GameObject GameObject { get { return gameObject; } }

        public void ThrowEvent(string eventID)
        {
            XrEventManager.Instance.ThrownEvent(this, new XrEventArgs() { EventID = eventID });
        }
        void Start()
        {
            if (m_Trigger == XrEventTriggers.ON_START)
            {
                ThrowEvent(EventID);
            }
        }

        void Update()
        {
            // Throws every frame while this trigger is selected.
            if (m_Trigger == XrEventTriggers.ON_UPDATE)
            {
                ThrowEvent(EventID);
            }
        }

        /// <summary>
        /// OnMouseDown and OnMouseUp need a Collider on this object.
        /// </summary>
        void OnMouseDown()
        {
            if (m_Trigger == XrEventTriggers.ON_MOUSE_DOWN)
            {
                ThrowEvent(EventID);
            }
        }

        void OnMouseUp()
        {
            if (m_Trigger == XrEventTriggers.ON_MOUSE_UP)
            {
                ThrowEvent(EventID);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // Needs a trigger collider, plus a Rigidbody on one of the two objects. The tag must
            // match exactly.
            if (m_Trigger == XrEventTriggers.ON_TRIGGER_ENTER)
            {
                if (other.tag == m_ColliderTag)
                {
                    ThrowEvent(EventID);
                }
            }
        }
    }

    /// <summary>
    /// Component for throwing sequence of events enumerated in selected list consecutively.
    /// </summary>
    public class XrEventThrowerSequence : XrEventThrower
    {
        /// <summary>
        /// Cycles through EventIds. The index is advanced before throwing, so the first
        /// ThrowNextEvent sends StartIndex+1. With three IDs and StartIndex 0, it sends 1, 2, 0. A
        /// first ThrowPreviousEvent sends 2.
        /// </summary>
        [Tooltip("List of sorted EventIds to throw in sequence.")]
        public List<string> EventIds;
        [Tooltip("Index of initial EventId.")]
        public int StartIndex;
        private int m_Index;

        void Start()
        {
            m_Index = StartIndex;
        }

        public void ThrowNextEvent()
        {
            m_Index++;
            // Wraps to 0. With an empty list the indexing below throws.
            if (m_Index >= EventIds.Count)
            {
                m_Index = 0;
            }

            string eventId = EventIds[m_Index];
            ThrowEvent(eventId);
        }

        public void ThrowPreviousEvent()
        {
            m_Index--;
            if (m_Index < 0)
            {
                m_Index = EventIds.Count - 1;
            }

            string eventId = EventIds[m_Index];
            ThrowEvent(eventId);
        }
    }

    /// <summary>
    /// Interface for crating objects with ability to declare event with ID as attribute and various triggers in editor to invoke it.
    /// </summary>
    public interface IEventThrower
    {
        GameObject GameObject { get; }
        string EventID { get; }
        void ThrowEvent(string eventID);
    }

    /// <summary>
    /// Argument which could be passed with handled event.
    /// </summary>
    public class XrEventArgs : EventArgs
    {
        /// <summary>
        /// LayerID and Bool are read only by layer events. When not set they default to 0 and
        /// false.
        /// </summary>
        public string EventID { get; set; }
        public int LayerID { get; set; }
        public bool Bool { get; set; }

    }

    /// <summary>
    /// The component where actions are called when thrown event ID is same as its.
    /// </summary>
    public class XrEventHandler : MonoBehaviour, IEventHandler
    {
        [SerializeField, Tooltip("Event ID to recognize correct event (pairing with XrEventThrower.")]
        private string m_EventID;
        public string EventID{ get { return m_EventID; } }

        [SerializeField, Tooltip("Actions to invoke when event ID is throwed.")]
        private UnityEvent m_OnEventThrowed;

        public void HandleOnEventThrowed(IEventThrower sender, XrEventArgs eventArgs)
        {
            // Only the ID is compared. Sender, LayerID and Bool are ignored.
            if (eventArgs.EventID == m_EventID)
            {
                m_OnEventThrowed?.Invoke();
            }
        }

        void OnEnable()
        {
            XrEventManager.OnXrEventThrowed += HandleOnEventThrowed;
        }
        void OnDisable()
        {
            XrEventManager.OnXrEventThrowed -= HandleOnEventThrowed;
        }
    }

    /// <summary>
    /// Interface for methods which handle thrown event.
    /// </summary>
    public interface IEventHandler
    {
        string EventID { get; }
        void HandleOnEventThrowed(IEventThrower sender, XrEventArgs eventArgs);
    }
}
