/*
 * A scene-wide holder of toolboxes. It publishes itself through the static Instance on Awake and
 * starts with a DefaultToolBox component as current. Callers can add one toolbox per type, switch
 * between the added ones and subscribe to press-down notifications.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Toolboxes
{
    public class ToolBoxManager:MonoBehaviour
    {
        /// <summary>
        /// 自動設置管理的 Static Instance
        /// </summary>
        public static ToolBoxManager Instance;
        private ToolBox _currentToolbox;
        private List<ToolBox> _toolBoxes;
        public delegate void DelOnPresDown();
        public event DelOnPresDown OnPressDown;

        public ToolBox CurrentToolbox
        {
            get { return _currentToolbox; }
            private set { _currentToolbox = value; }
        }

        /// <summary>
        /// The starting DefaultToolBox is not put in _toolBoxes, so Set&lt;T&gt; and Set(int)
        /// choose only among toolboxes added through AddToolBox.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            _toolBoxes = new List<ToolBox>();
            _currentToolbox = gameObject.AddComponent<DefaultToolBox>();
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// 創建一個ToolBox 基於範型 只能一個型號
        /// </summary>
        public T AddToolBox<T>() where T:ToolBox
        {
            // Subclasses match too: AddToolBox<ToolBox>() fails because the starting
            // DefaultToolBox is a ToolBox. A rejected add returns null.
            if (gameObject.GetComponent<T>() != null || _toolBoxes.OfType<T>().Any())
            {
                Debug.LogError("You can not add same toolbox type multiple times.");

                return default(T);
            }

            T box = gameObject.AddComponent<T>();
            _toolBoxes.Add(box);

            return box;
        }

        /// <summary>
        /// 設置選用的 ToolBox
        /// </summary>
        public void Set<T>() where T : ToolBox
        {
            // CurrentToolbox is overwritten even when no match is found, which leaves it null
            // after the error.
            _currentToolbox = _toolBoxes.OfType<T>().FirstOrDefault();

            if (_currentToolbox == null)
            {
                Debug.LogError("Specified toolBox was not found. Please add toolbox first.");
            }
        }

        /// <summary>
        /// 設置第幾個 ToolBox是 正在使用
        /// </summary>
        public void Set(int index)
        {
            // Valid indexes run from 0 to count minus one: with two added toolboxes, index 2 is
            // rejected and the current toolbox is kept.
            if (index < 0 || index > _toolBoxes.Count - 1)
            {
                Debug.LogError("Could not set ToolBox. Specified index value must be between 0 - number of added toolboxes.");
                return;
            }

            _currentToolbox = _toolBoxes[index];
        }

        public void RaiseOnPressDown()
        {
            if (OnPressDown != null)
            {
                OnPressDown();
            }
        }
    }
}
