namespace CalraTo.Viewer.Presentation.Animations.Toolboxes
{
    using UnityEngine;

    /// <summary>
    /// Behaviour attached to gameobject which implements default toolbox functionality.
    /// </summary>
    public class InputToolBox : InputEvents
    {
        private bool _useDefualt = false;
        public bool Lock;
        private ToolBoxManager m_ToolBoxManager;
        private ToolBoxManager tb { get => m_ToolBoxManager ?? (m_ToolBoxManager = ToolBoxManager.Instance); set => m_ToolBoxManager = value; }

        public ToolBox DefaultToolBox;

        private void Start()
        {
            tb = ToolBoxManager.Instance;
        }

        public override void Hover(bool isOver)
        {
            if (!UseDefaultToolBox())
            {
                tb.CurrentToolbox.Hover(isOver);
            }
            else
            {
                DefaultToolBox.Hover(isOver);
            }
        }

        public override void Press(bool isDown)
        {
            if (isDown)
            {
                tb.RaiseOnPressDown();
            }

            if (!UseDefaultToolBox())
            {
                tb.CurrentToolbox.Press(isDown);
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
                tb.CurrentToolbox.Select(selected);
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

        public override void Click(bool autoClick)
        {
            if (tb == null)
            {
                tb = ToolBoxManager.Instance;
            }
            if (!UseDefaultToolBox())
            {
                tb.CurrentToolbox?.Click(autoClick);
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
                tb.CurrentToolbox.DoubleClick();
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
                tb.CurrentToolbox.Drag(delta);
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
                tb.CurrentToolbox.Drop(go);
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
                tb.CurrentToolbox.Input(text);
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
                tb.CurrentToolbox.Tooltip(show);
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
                tb.CurrentToolbox.Scroll(delta);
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
                tb.CurrentToolbox.Key(key);
            }
            else
            {
                DefaultToolBox.Key(key);
            }
        }

        private bool UseDefaultToolBox()
        {
            if (DefaultToolBox == null) return false;

            if (tb.CurrentToolbox.GetType() == typeof(DefaultToolBox))
                return true;
            else if(Lock)
                return true;
            else
                return false;
        }

        public void Clear()
        {
            DefaultToolBox = null;
            tb = null;
        }
    }
}
