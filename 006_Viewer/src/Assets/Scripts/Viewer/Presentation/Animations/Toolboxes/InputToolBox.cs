/*
 * Routes a shape's input to one of two places: the toolbox the ToolBoxManager has made current, or
 * this shape's own DefaultToolBox. UseDefaultToolBox decides on each event, so switching the
 * manager's toolbox or changing Lock changes routing at once. A press down also raises the
 * manager's OnPressDown first. The manager reference is fetched lazily from
 * ToolBoxManager.Instance, which must exist before events arrive.
 */
namespace CalraTo.Viewer.Presentation.Animations.Toolboxes
{
    using UnityEngine;

    /// <summary>
    /// Behaviour attached to gameobject which implements default toolbox functionality.
    /// </summary>
    public class InputToolBox : InputEvents
    {
        private bool _useDefualt = false;
        /// <summary>
        /// Set from the model toolbox's Lock by MapToolBox. When true and a DefaultToolBox exists,
        /// events stay with it whatever toolbox the manager has made current.
        /// </summary>
        public bool Lock;
        private ToolBoxManager m_ToolBoxManager;
        /// <summary>
        /// Falls back to ToolBoxManager.Instance whenever the field is null, so after Clear the
        /// next event picks up the current manager again.
        /// </summary>
        private ToolBoxManager Manager { get => m_ToolBoxManager ?? (m_ToolBoxManager = ToolBoxManager.Instance); set => m_ToolBoxManager = value; }

        /// <summary>
        /// The shape's own toolbox; while it is null every event goes to the manager's current
        /// toolbox.
        /// </summary>
        public ToolBox DefaultToolBox;

        private void Start()
        {
            Manager = ToolBoxManager.Instance;
        }

        public override void Hover(bool isOver)
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Hover(isOver);
            }
            else
            {
                DefaultToolBox.Hover(isOver);
            }
        }

        /// <summary>
        /// OnPressDown is raised on every press down, before routing and whichever toolbox then
        /// receives the press; releases raise nothing.
        /// </summary>
        public override void Press(bool isDown)
        {
            if (isDown)
            {
                Manager.RaiseOnPressDown();
            }

            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Press(isDown);
            }
            else
            {
                DefaultToolBox.Press(isDown);
            }
        }

        public override void Select(bool selected)
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Select(selected);
            }
            else
            {
                DefaultToolBox.Select(selected);
            }
        }

        public override void Click()
        {
            Click(false);
        }

        /// <summary>
        /// Unlike the other events, Click accepts a null toolbox on either path and then does
        /// nothing; autoClick is passed through unchanged.
        /// </summary>
        public override void Click(bool autoClick)
        {
            if (Manager == null)
            {
                Manager = ToolBoxManager.Instance;
            }
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox?.Click(autoClick);
            }
            else
            {
                DefaultToolBox?.Click(autoClick);
            }
        }

        public override void DoubleClick()
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.DoubleClick();
            }
            else
            {
                DefaultToolBox.DoubleClick();
            }
        }

        public override void Drag(Vector2 delta)
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Drag(delta);
            }
            else
            {
                DefaultToolBox.Drag(delta);
            }
        }

        public override void Drop(GameObject go)
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Drop(go);
            }
            else
            {
                DefaultToolBox.Drop(go);
            }
        }

        public override void Input(bool text)
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Input(text);
            }
            else
            {
                DefaultToolBox.Input(text);
            }
        }

        public override void Tooltip(bool show)
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Tooltip(show);
            }
            else
            {
                DefaultToolBox.Tooltip(show);
            }
        }

        public override void Scroll(float delta)
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Scroll(delta);
            }
            else
            {
                DefaultToolBox.Scroll(delta);
            }
        }

        public override void Key(KeyCode key)
        {
            if (!UseDefaultToolBox())
            {
                Manager.CurrentToolbox.Key(key);
            }
            else
            {
                DefaultToolBox.Key(key);
            }
        }

        /// <summary>
        /// Returns true when a DefaultToolBox exists and either Lock is set or the manager's
        /// current toolbox is exactly DefaultToolBox; because GetType is compared, a subclass does
        /// not count. E.g. on an unlocked shape, once the manager has switched to another toolbox,
        /// events go to the manager.
        /// </summary>
        private bool UseDefaultToolBox()
        {
            if (DefaultToolBox == null) return false;

            if (Manager.CurrentToolbox.GetType() == typeof(DefaultToolBox))
                return true;
            else if(Lock)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Drops both references, so later events reach the manager's current toolbox, with Manager
        /// fetched again from Instance.
        /// </summary>
        public void Clear()
        {
            DefaultToolBox = null;
            Manager = null;
        }
    }
}
