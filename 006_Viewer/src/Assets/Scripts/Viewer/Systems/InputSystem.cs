/*
 * Base input component that calls the subclass's Proccess every frame and delivers events to
 * objects through SendMessage. Start initializes only if a subclass set TargetCamera before base
 * Start runs.
 */
using CalraTo.Viewer.Cameras;
using UnityEngine;
using CalraTo.Gestures;

namespace CalraTo.Viewer.Systems {
	public abstract class InputSystem : MonoBehaviour
	{
		[SerializeField]
		protected GestureManager m_GestureManager;

		public ICameraRaycaster TargetCamera { get; protected set; }
		public ViewerUICamera UICamera { get; protected set; }

		public bool IsInitialized { get; private set; }

		protected virtual void Start()
		{
			if (TargetCamera != null)
			{
				Initialize(TargetCamera);
			}
			else
			{
				Debug.LogError("Targer camera wasnt setted up!!!", gameObject);
			}
		}

		public virtual void Notify(GameObject go, string funcName, object obj)
		{
			if (go != null)
			{
				// DontRequireReceiver means an object with no matching method is skipped silently.
				// A null object is skipped here.
				go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
			}
		}

		void Update()
		{
			Proccess();
		}

		public abstract void Proccess();

		public virtual void Initialize(ICameraRaycaster camera)
		{
			IsInitialized = true;
		}
	}
}
